using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380PPtsaFunControl.xaml
    /// </summary>
    public partial class SP380PPtsaFunControl : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, since the named Slope, t1 and t2 boxes exist only
        /// after it.
        /// </summary>
        public SP380PPtsaFunControl()
        {
            InitializeComponent();
        }
    }
}
