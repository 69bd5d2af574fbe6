using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// Two numeric inputs (WpfUserDialogsLoginViewModel): the login and password fields; OK is enabled while both
    /// pass the view model's check.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e) => DialogInput.TextChanged(sender);
    }
}
