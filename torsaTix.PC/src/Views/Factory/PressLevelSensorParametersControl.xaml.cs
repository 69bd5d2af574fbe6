/*
 * Fills the unit selector with three unit pairs the first time the grid loads and selects the
 * first one, inch-gal.
 */
using System.Windows.Controls;
using System.Windows;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// PressLevelSensorParametersControl.xaml 的交互逻辑
	/// </summary>
	public partial class PressLevelSensorParametersControl : UserControl
	{
		private bool _loaded = false;
		public PressLevelSensorParametersControl() => InitializeComponent();

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again after the control is removed and re-added, so this flag keeps
			// the three items from being added a second time.
			if (!_loaded)
			{
				UnitFlag.Items.Add("inch-gal");
				UnitFlag.Items.Add("m-L");
				UnitFlag.Items.Add("cm-L");
				UnitFlag.SelectedIndex = 0;
				_loaded = true;
			}
		}
	}
}
