/*
 * Code-behind for the HM1700 factory view. It keeps the message text box scrolled to its newest
 * text, and on Loaded it hands control to the view model's OnLoaded.
 */
using System.Windows.Controls;
using System.Windows;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// HM1700FactoryView.xaml 的交互逻辑
	/// </summary>
	public partial class HM1700FactoryView : UserControl
	{
		public HM1700FactoryView() => InitializeComponent();

		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

		/// <summary>
		/// WPF raises Loaded again whenever the control re-enters the visual tree, so OnLoaded can
		/// run more than once.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			(DataContext as ViewModels.HM1700FactoryViewModel).OnLoaded();
		}
	}
}
