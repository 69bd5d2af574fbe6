using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Diagnosis tab of the ST720 conductivity probes.
    /// </summary>
    public partial class ST720DiagnosisControl : UserControl
    {
        public ST720DiagnosisControl()
        {
            InitializeComponent();
        }
    }
}
