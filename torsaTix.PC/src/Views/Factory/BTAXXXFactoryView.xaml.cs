/*
 * Code-behind for a factory view that tells its BTAXXXFactoryViewModel when it has loaded and
 * keeps the message box scrolled to its newest text.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// BTAXXXFactoryView.xaml 的交互逻辑
	/// </summary>
	public partial class BTAXXXFactoryView : UserControl
	{
		public BTAXXXFactoryView()
		{
			InitializeComponent();
		}

		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// The caret goes to the end before scrolling, so the newest line stays in view.
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			(this.DataContext as BTAXXXFactoryViewModel).OnLoaded();
		}
	}
}
