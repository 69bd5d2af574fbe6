using System.Windows.Controls;

namespace torsaTix.PC.Views.SP910
{
    /// <summary>
    /// PTSA tab of the SP910: the PTSA product name and factor written to the photometer.
    /// </summary>
    public partial class PtsaControl : UserControl
    {
        public PtsaControl()
        {
            InitializeComponent();
        }
    }
}
