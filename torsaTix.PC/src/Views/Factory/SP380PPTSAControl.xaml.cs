using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380PPTSAControl.xaml
    /// </summary>
    public partial class SP380PPTSAControl : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, or the named fields and buttons are still null.
        /// </summary>
        public SP380PPTSAControl()
        {
            InitializeComponent();
        }
    }
}
