using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory {
    /// <summary>
    /// Interaction logic for SP710ColorControl.xaml
    /// </summary>
    public partial class SP710ColorControl : UserControl {

        /// <summary>
        /// Builds the colour method, zero, blank and slope controls from XAML.
        /// </summary>
        public SP710ColorControl() {
            InitializeComponent();
        }
    }
}
