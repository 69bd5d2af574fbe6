/*
 * The volume list's Add and Delete buttons pass the list's selected index (-1 when nothing is
 * selected) to the bound view model's VolumeListAddOne or VolumeListDeleteOne. A
 * PressLevelSensorFactoryViewModel takes the call only when its product number is one of three
 * values. Otherwise the handler falls through to a LevelSensorFactoryViewModel check, and when
 * neither check matches, nothing happens.
 */
using System.Windows.Controls;
using System.Windows;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// LevelSensorVolumeListControl.xaml 的交互逻辑
	/// </summary>
	public partial class LevelSensorVolumeListControl : UserControl
	{
		public LevelSensorVolumeListControl() => InitializeComponent();


		private void Add_Click(object sender, RoutedEventArgs e)
		{			
			int selectedIndex = VolumeList.SelectedIndex;
			if (DataContext is ViewModels.PressLevelSensorFactoryViewModel levelSensorFactoryViewModel)
			{
				// The return ends the handler here, so the later LevelSensorFactoryViewModel check
				// is not reached for these product numbers.
				if (levelSensorFactoryViewModel.SysProductNumber == 54005 || levelSensorFactoryViewModel.SysProductNumber == 54009 || levelSensorFactoryViewModel.SysProductNumber == 54010)
				{
					levelSensorFactoryViewModel.VolumeListAddOne(selectedIndex);
					return;
				}
			}
			if (DataContext is ViewModels.LevelSensorFactoryViewModel levelSensorFactoryViewModel1)
			{
				levelSensorFactoryViewModel1.VolumeListAddOne(selectedIndex);
			}


		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			int selectedIndex = VolumeList.SelectedIndex;
			if(DataContext is ViewModels.PressLevelSensorFactoryViewModel levelSensorFactoryViewModel)
			{
				if (levelSensorFactoryViewModel.SysProductNumber == 54005 || levelSensorFactoryViewModel.SysProductNumber == 54009 || levelSensorFactoryViewModel.SysProductNumber == 54010)
				{
					levelSensorFactoryViewModel.VolumeListDeleteOne(selectedIndex);
					return;
				}
			}
			if(DataContext is ViewModels.LevelSensorFactoryViewModel levelSensorFactoryViewModel1)
			{
				levelSensorFactoryViewModel1.VolumeListDeleteOne(selectedIndex);
			}
		}
	}
}
