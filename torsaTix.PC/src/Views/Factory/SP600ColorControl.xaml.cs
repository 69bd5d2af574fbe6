/*
 * Code-behind for a WPF user control that loads its XAML content. Its TargetUpdated and
 * TextChanged handlers are wired from the markup but take no action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using torsaTix.PC.ViewModels;
using Acr.UserDialogs;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// Interaction logic for SP600ColorControl.xaml
	/// </summary>
	public partial class SP600ColorControl : UserControl
	{
		public SP600ColorControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// WPF raises TargetUpdated only for bindings that set NotifyOnTargetUpdated.
		/// </summary>
		private void TextBox_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
		{
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
		}
	}
}
