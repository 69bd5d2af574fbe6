using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Diagnosis tab of the ST540 stainless-steel probes.
    /// </summary>
    public partial class ST540SSDiagnosisControl : UserControl
    {
        public ST540SSDiagnosisControl()
        {
            InitializeComponent();
        }
    }
}
