using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// Interaction logic for SP400SP710SeriesFlcnFuntion.xaml
	/// </summary>
	public partial class SP400SP710SeriesFlcnFuntion : UserControl
	{
		public SP400SP710SeriesFlcnFuntion()
		{
			// Only builds the XAML tree, which holds an empty grid.
			InitializeComponent();
		}
	}
}
