using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380PPolymerControl.xaml
    /// </summary>
    public partial class SP380PPolymerControl : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, since the named range, threshold and factor controls
        /// exist only after it.
        /// </summary>
        public SP380PPolymerControl()
        {
            InitializeComponent();
        }
    }
}
