/*
 * Page control whose only code loads its XAML layout.
 */
using System.Windows.Controls;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
	public partial class ST500PageControl : UserControl
	{
		public ST500PageControl()
		{
			InitializeComponent();
			
		}

	}
}
