/*
 * Code-behind for a WPF user control that loads its XAML content and marks itself loaded.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;
using Acr.UserDialogs;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// Interaction logic for SP395PGATestControl.xaml
	/// </summary>
	public partial class SP395PGATestControl : UserControl
	{
		public SP395PGATestControl()
		{
			InitializeComponent();
		}

		private bool Form_Loaded = false;

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			// The flag is set only on the first Loaded event and is not read anywhere else.
			if (!Form_Loaded)
			{
				Form_Loaded = true;
			}
		}
	}
}
