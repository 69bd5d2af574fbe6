using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP400SysControl.xaml
    /// </summary>
    public partial class SP400SysControl : UserControl
    {
        /// <summary>
        /// The markup is an empty grid, so no handlers are wired.
        /// </summary>
        public SP400SysControl()
        {
            InitializeComponent();
        }
    }
}
