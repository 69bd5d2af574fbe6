/*
 * Code-behind for a user control that, on its grid's first Loaded event, fills the Form list with
 * three measurement choices and the R list with four sample entries, then selects the first entry
 * in each.
 */
using System.Windows.Controls;
using System.Windows;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory {
    /// <summary>
    /// Interaction logic for SP600CondControl.xaml
    /// </summary>
    public partial class SP600CondControl : UserControl {

        bool Form_Loaded = false;

        public SP600CondControl() {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e) {
            // Loaded can fire again when the control re-enters the visual tree, so this flag stops
            // a second load from growing Form to six items.
            if (!Form_Loaded) {
                Form.Items.Add("Conductivity");
                Form.Items.Add("TDS");
                Form.Items.Add("Resistance");
                Form.SelectedIndex = 0;

                R.Items.Add("SampleRx1");
                R.Items.Add("SampleRx2");
                R.Items.Add("SampleRx3");
                R.Items.Add("SampleRx4");
                R.SelectedIndex = 0;

                Form_Loaded = true;
            }
        }
    }
}
