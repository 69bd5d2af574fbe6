/*
 * On its first load only, this parameter panel fills the BTLE mode list ("Observer", "Pherial")
 * and the DAC output list (1 to 4), and starts each on its first item.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// BTAXXXParaControl.xaml 的交互逻辑
	/// </summary>
	public partial class BTAXXXParaControl : UserControl
	{
		bool Form_Loaded = false;

		public BTAXXXParaControl()
		{
			InitializeComponent();
		}


		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The flag stops a repeated Loaded event from adding the items twice.
			if (!Form_Loaded)
			{
				BTLEMode.Items.Add("Observer");
				BTLEMode.Items.Add("Pherial");
				BTLEMode.SelectedIndex = 0;

				DACOutput.Items.Add("1");
				DACOutput.Items.Add("2");
				DACOutput.Items.Add("3");
				DACOutput.Items.Add("4");
				DACOutput.SelectedIndex = 0;

				Form_Loaded = true;
			}
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
