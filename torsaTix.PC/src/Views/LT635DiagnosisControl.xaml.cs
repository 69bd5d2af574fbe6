using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Diagnosis tab of the LT635 probes.
    /// </summary>
    public partial class LT635DiagnosisControl : UserControl
    {
        public LT635DiagnosisControl()
        {
            InitializeComponent();
        }
    }
}
