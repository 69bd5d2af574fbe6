using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380SysControl.xaml
    /// </summary>
    public partial class SP380SysControl : UserControl
    {
        /// <summary>
        /// The markup is an empty grid, so no handlers are wired.
        /// </summary>
        public SP380SysControl()
        {
            InitializeComponent();
        }
    }
}
