/*
 * A login window that requires both fields to be filled before handing the password to its view
 * model. It also defines an attached property that lets a binding close a window by setting its
 * dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;
using Resources = torsaTix.PC.Properties.Resources;

namespace torsaTix.PC.Views
{
	public partial class SolraRioLoginView : Window
	{
		public SolraRioLoginView()
		{
			InitializeComponent();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			var username = UserNameTextBox.Text;
			var password = PasswordTextBox.Password;

			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				MessageBox.Show(this, Properties.Resources.SolraRioLoginView_Str_35_0_0, Properties.Resources.CTVP_Name, MessageBoxButton.OK,
					MessageBoxImage.Error);
				return;
			}

			if (DataContext is SolraRioLoginViewModel vm)
			{
				// Only the password is passed to the view model; the user name is checked only for
				// being non-empty.
				vm.Ok(password);
			}
		}

		private void SolraRioLoginView_Activated(object sender, System.EventArgs e)
		{
			UserNameTextBox.Focus();
		}
	}

	public static class DialogCloser
	{
		public static readonly DependencyProperty DialogResultProperty =
			DependencyProperty.RegisterAttached("DialogResult", typeof(bool?),
				typeof(DialogCloser), new PropertyMetadata(DialogResultChanged));

		private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is Window window)
			{
				// Setting DialogResult on a window shown with ShowDialog closes it with that
				// result.
				window.DialogResult = e.NewValue as bool?;
			}
		}

		public static void SetDialogResult(Window target, bool? value)
		{
			target.SetValue(DialogResultProperty, value);
		}
	}
}
