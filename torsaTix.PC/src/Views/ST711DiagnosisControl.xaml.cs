using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Diagnosis tab of the ST710, ST711 and ST712 pH/ORP probes.
    /// </summary>
    public partial class ST711DiagnosisControl : UserControl
    {
        public ST711DiagnosisControl()
        {
            InitializeComponent();
        }
    }
}
