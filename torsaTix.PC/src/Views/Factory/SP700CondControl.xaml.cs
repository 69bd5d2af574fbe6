/*
 * Code-behind that fills two XAML-declared lists with fixed choices the first time its grid loads,
 * preselecting the first entry of each.
 */
using System.Windows;
using System.Windows.Controls;


namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP700CondControl.xaml
    /// </summary>
    public partial class SP700CondControl : UserControl
    {
        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, so this flag keeps
        /// the lists from gaining duplicate entries.
        /// </summary>
        private bool Form_Loaded = false;
        public SP700CondControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Form_Loaded)
            {
                Form.Items.Add("Conductivity");
                Form.Items.Add("TDS");
                Form.Items.Add("Resistance");
                // Index 0 makes Conductivity the default choice.
                Form.SelectedIndex = 0;

                R.Items.Add("SampleRx1");
                R.Items.Add("SampleRx2");
                R.Items.Add("SampleRx3");
                R.Items.Add("SampleRx4");
                // Index 0 makes SampleRx1 the default choice.
                R.SelectedIndex = 0;
                Form_Loaded = true;
            }
        }
    }
}
