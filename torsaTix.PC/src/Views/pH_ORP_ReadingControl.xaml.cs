using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Reading tab of the SP7xx pH/ORP module: measure until the pH settles, and calibrate pH and ORP.
    /// </summary>
    public partial class pH_ORP_ReadingControl : UserControl
    {
        public pH_ORP_ReadingControl()
        {
            InitializeComponent();
        }
    }
}
