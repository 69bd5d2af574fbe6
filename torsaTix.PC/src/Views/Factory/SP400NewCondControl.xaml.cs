/*
 * Code-behind for a WPF control that fills two selector controls from its XAML, Form and R, with
 * fixed entries and selects the first entry in each when its grid first loads.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;
using Acr.UserDialogs;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// Interaction logic for SP400NewCondControl.xaml
	/// </summary>
	public partial class SP400NewCondControl : UserControl
	{
		public SP400NewCondControl()
		{
			InitializeComponent();
		}

		private bool Form_Loaded = false;

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters the visual tree, so the flag stops
			// the entries from being added twice.
			if (!Form_Loaded)
			{
				Form.Items.Add("Conductivity");
				Form.Items.Add("TDS");
				Form.Items.Add("Resistance");
				Form.SelectedIndex = 0;

				R.Items.Add("SampleRx1");
				R.Items.Add("SampleRx2");
				R.Items.Add("SampleRx3");
				R.Items.Add("SampleRx4");
				R.SelectedIndex = 0;
				Form_Loaded = true;
			}
		}
	}
}
