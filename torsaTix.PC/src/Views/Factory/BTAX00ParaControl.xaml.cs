/*
 * On its first grid load this panel tells its BTAX00FactoryViewModel that it has loaded and then
 * fills the device-index list with 1 to 15. Later selection changes go back to the same view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// BTAX00ParaControl.xaml 的交互逻辑
	/// </summary>
	public partial class BTAX00ParaControl : UserControl
	{
		bool Form_Loaded = false;

		public BTAX00ParaControl()
		{
			InitializeComponent();
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control is shown again, and the flag keeps the list
			// from being rebuilt.
			if (!Form_Loaded)
			{
				(this.DataContext as BTAX00FactoryViewModel).OnLoaded();

				DeviceIndex.Items.Clear();

				for (int i = 1; i <= 15; i++)
				{
					string text = i.ToString();

					DeviceIndex.Items.Add(text);
				}
				// Moving from no selection to index 0 ("1") raises SelectionChanged, so the
				// handler below already runs once here.
				DeviceIndex.SelectedIndex = 0;

				Form_Loaded = true;
			}
		}

		private void DeviceIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var viewModel = DataContext as BTAX00FactoryViewModel;
			if (viewModel != null)
			{
				viewModel.DeviceSelectionChanged();
			}
		}
	}
}
