/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;
using Acr.UserDialogs;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// Interaction logic for SP400SP710SeriesPTSAFuction.xaml
	/// </summary>
	public partial class SP400SP710SeriesPTSAFuction : UserControl
	{
		public SP400SP710SeriesPTSAFuction()
		{
			InitializeComponent();
		}
	}
}
