/*
 * Tab panel that stops the view model of the tab being left and starts the one being selected, so
 * only the shown tab runs.
 */
using System;
using System.Windows.Controls;
using WPF.Bootstrap.Controls;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
	public class StartStopTabInPanel : TabInPanel
	{
		public StartStopTabInPanel()
		{
			SelectionChanged += OnSelectionChanged; 
		}

		private async void OnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			// Only single-item changes are handled; on the first selection nothing is removed, so
			// only the start step runs.
			if (selectionChangedEventArgs.RemovedItems.Count == 1)
			{
				(selectionChangedEventArgs.RemovedItems[0] as TabViewModel)?.StopTab();
			}
			if (selectionChangedEventArgs.AddedItems.Count == 1)
			{
				if (selectionChangedEventArgs.AddedItems[0] is TabViewModel item)
				{
					// The stop step runs before this await, so the old tab stops before the new
					// one starts.
					await item.StartTab();
				}
			}
		}
	}
}
