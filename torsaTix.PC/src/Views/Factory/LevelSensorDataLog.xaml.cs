/*
 * Code-behind for the level sensor data log view; it only builds its XAML content.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// LevelSensorDataLog.xaml 的交互逻辑
	/// </summary>
	public partial class LevelSensorDataLog : UserControl
	{
		public LevelSensorDataLog() => InitializeComponent();
	}
}
