/*
 * Builds the chart model each time the control receives a ProbeChartViewModel as its data context;
 * other data contexts are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.Core;

namespace torsaTix.PC.Views
{
	public class ProbeChartTab : UserControl
	{
		public ProbeChartTab()
		{
			DataContextChanged += ProbeChartTab_DataContextChanged;
		}

		private void ProbeChartTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			(DataContext as ProbeChartViewModel)?.CreateChartModel();
		}
	}
}
