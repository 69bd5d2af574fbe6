/*
 * Code-behind for the press level sensor factory view. When the tab control loads, it calls the
 * view model's OnLoaded, and it keeps the message text box scrolled to its newest text.
 */
using System.Windows.Controls;
using System.Windows;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// PressLevelSensorFactoryView.xaml 的交互逻辑
	/// </summary>
	public partial class PressLevelSensorFactoryView : UserControl
	{
		public PressLevelSensorFactoryView() => InitializeComponent();

		/// <summary>
		/// WPF can raise the tab control's Loaded again when it re-enters the visual tree, so
		/// OnLoaded may run more than once.
		/// </summary>
		private void TabControl_Loaded(object sender, RoutedEventArgs e)
		{
			(DataContext as ViewModels.PressLevelSensorFactoryViewModel).OnLoaded();
		}

		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// 滚动到结尾
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}
	}
}
