/*
 * Modal dialog that creates or edits one product record: name, P1, P2 and factor. The two-argument
 * constructor copies the caller's record into cProduct, and the empty constructor starts from a
 * blank record. Window_Loaded copies cProduct into the text boxes. OK checks each box in turn and
 * writes it back, so a failure on a later box leaves earlier fields already changed in cProduct.
 * DialogResult becomes true only when every check passes.
 */
using System.Windows;
using torsaTix.Model.Solrario;
using torsaTix.PC.Properties;

namespace torsaTix.PC.Views.SP910
{
	/// <summary>
	/// ProductEditWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ProductEditWindow : Window
	{
		/// <summary>
		/// Holds the result. The two-argument constructor fills it with a copy of the caller's
		/// object, so a cancelled edit leaves that object as it was.
		/// </summary>
		public ClFile cProduct = new ClFile(); 
		/// <summary>
		/// The edit path sets this to false, which makes the name box read-only for that edit.
		/// </summary>
		private bool PNEnabled = true;

		public ProductEditWindow()
		{
			this.InitializeComponent();
		}

		public ProductEditWindow(ClFile clFile,bool PnEnabled = true)
		{
			this.InitializeComponent();
			// Pn and Factor go through the constructor and the other three fields are copied after
			// it, so the dialog edits this copy and never the caller's object.
			cProduct = new ClFile(clFile.Pn, clFile.Factor) { Index = clFile.Index, P1 = clFile.P1, P2 = clFile.P2, IsChecked = clFile.IsChecked };
			PNEnabled = PnEnabled;
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ProductNameTextBox.Text = cProduct.Pn;
			ProductNameTextBox.IsEnabled = PNEnabled;
			P1TextBox.Text = cProduct.P1.ToString();
			P2TextBox.Text = cProduct.P2.ToString();
			FactorTextBox.Text = cProduct.Factor.ToString();
		}

		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			// A name must be 1 to 16 characters long; "" fails here and a 17-character name fails
			// on the next check.
			if (ProductNameTextBox.Text.Length < 1)
			{
				MessageBox.Show(Properties.Resources.ProductEditError1, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			if (ProductNameTextBox.Text.Length > 16)
			{
				MessageBox.Show(Properties.Resources.ProductEditError2, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			cProduct.Pn = ProductNameTextBox.Text;
			
			// TryParse uses the current culture, so "1,5" may be rejected where "1.5" is accepted.
			if (float.TryParse(P1TextBox.Text, out float temp))
			{
				cProduct.P1 = temp;
			}
			else
			{
				MessageBox.Show(Properties.Resources.ProductEditError3, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (float.TryParse(P2TextBox.Text, out temp))
			{
				cProduct.P2 = temp;
			}
			else
			{
				MessageBox.Show(Properties.Resources.ProductEditError4, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (float.TryParse(FactorTextBox.Text, out temp))
			{
				cProduct.Factor= temp;
			}
			else
			{
				MessageBox.Show(Properties.Resources.ProductEditError5, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Assigning DialogResult closes the window and makes ShowDialog return true.
			this.DialogResult = true;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
