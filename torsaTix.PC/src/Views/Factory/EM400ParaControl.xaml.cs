/*
 * Code-behind for the EM400 parameter control; its constructor only builds the XAML content.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// EM400ParaControl.xaml 的交互逻辑
	/// </summary>
	public partial class EM400ParaControl : UserControl
	{
		public EM400ParaControl() => InitializeComponent();

	}
}
