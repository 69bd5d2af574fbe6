using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// The four coefficients of a third-order polynomial (WpfUserDialogsMutipleInputViewModel); each edit is
    /// re-checked as a number.
    /// </summary>
    public partial class MutipleParameterWindow : Window
    {
        public MutipleParameterWindow()
        {
            InitializeComponent();
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e) => DialogInput.TextChanged(sender);
    }
}
