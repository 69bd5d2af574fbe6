/*
 * On grid load this EM400 view calls OnLoaded on its EM400FactoryViewModel, and it keeps the
 * message box scrolled to the latest text.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// EM400FactoryView.xaml 的交互逻辑
	/// </summary>
	public partial class EM400FactoryView : UserControl
	{
		public EM400FactoryView()
		{
			InitializeComponent();
		}



		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// The caret goes to the end first, so scrolling lands on the newest output.
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			(this.DataContext as EM400FactoryViewModel).OnLoaded();
		}
	}

}
