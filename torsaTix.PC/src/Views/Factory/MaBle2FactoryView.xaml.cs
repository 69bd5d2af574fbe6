/*
 * Code-behind for the MaBle2 factory view; its only logic keeps the message text box scrolled to
 * the end as text is added.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// MaBle2FactoryView.xaml 的交互逻辑
	/// </summary>
	public partial class MaBle2FactoryView : UserControl
	{
		public MaBle2FactoryView() => InitializeComponent();

		
		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// 滚动到结尾
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

	}
}
