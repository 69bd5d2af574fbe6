/*
 * On its first grid load this online panel offers device indexes 1 to 4 and selects "1". Every
 * later selection change is reported to a BTAXXXFactoryViewModel found in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// BTAXXXOnlineControl.xaml 的交互逻辑
	/// </summary>
	public partial class BTAXXXOnlineControl : UserControl
	{
		bool Form_Loaded = false;

		public BTAXXXOnlineControl()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!Form_Loaded)
			{
				DeviceIndex.Items.Add("1");
				DeviceIndex.Items.Add("2");
				DeviceIndex.Items.Add("3");
				DeviceIndex.Items.Add("4");
				// Setting index 0 raises SelectionChanged, so the handler below already runs
				// during this load.
				DeviceIndex.SelectedIndex = 0;

				Form_Loaded = true;
			}
		}

		private void DeviceIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// With any other DataContext the change is ignored.
			var viewModel = DataContext as BTAXXXFactoryViewModel;
			if (viewModel != null)
			{
				viewModel.DeviceSelectionChanged();
			}
		}
	}
}
