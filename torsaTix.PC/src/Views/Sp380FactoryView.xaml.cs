/*
 * Keeps the message text box scrolled to its newest text and calls the view model's OnLoaded when
 * the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views
{
	public partial class Sp380FactoryView : UserControl
	{
		public Sp380FactoryView()
		{
			InitializeComponent();
		}

		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			(DataContext as SP380FactoryViewModel).OnLoaded();
		}
	}
}
