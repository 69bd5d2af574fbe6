using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory {
    /// <summary>
    /// Interaction logic for SP710FluoresceinControl.xaml
    /// </summary>
    public partial class SP710FluoresceinControl : UserControl {

        /// <summary>
        /// Builds the Low, Mid and High constant fields from XAML.
        /// </summary>
        public SP710FluoresceinControl() {
            InitializeComponent();
        }
    }
}
