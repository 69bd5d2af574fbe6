/*
 * Code-behind for a data-log panel that works with either of two factory view models, found
 * through DataContext. Reading the whole log or a range of it first collects the rows selected in
 * LogFilesList. It then awaits the view model's ReadLogFile and scrolls RecordFileList to its last
 * row. The same scroll-to-end step also runs when the record grid changes size or gets a new data
 * context, and selecting a record brings that row into view. Picking a log file asks only the
 * SP710 model to show it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP4xxSP7xxDataLog.xaml
    /// </summary>
    public partial class SP4xxSP7xxDataLog : UserControl
    {
        public SP4xxSP7xxDataLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired from the markup but takes no action.
        /// </summary>
        private void ListView_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Tries the SP710 model first and falls back to the SP395 model. If DataContext is
        /// neither, the click does nothing. When no log file is selected, null is passed rather
        /// than an empty list.
        /// </summary>
        private async void ReadLog_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as SP710FactoryViewModel;

            List<DataLogFile> SelectedList = null;
            if(LogFilesList.SelectedItems.Count > 0)
            {
                SelectedList = new List<DataLogFile>();
                foreach (var item in LogFilesList.SelectedItems)
                {
                    SelectedList.Add(item as DataLogFile);
                }
            }
            if (model != null)
            {
                // Awaited so that the scroll below runs only after the read task has completed.
                await model.ReadLogFile(SelectedList);
                if(RecordFileList.Items.Count > 0)
                {
                    // In a DataGrid's template, the first visual child is a Border whose Child is
                    // the ScrollViewer. The casts skip scrolling when the template is shaped
                    // differently.
                    var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                    if(border != null)
                    {
                        var scroll = border.Child as ScrollViewer;
                        if(scroll != null)
                        {
                            scroll.ScrollToEnd();
                        }
                    }
                }
            }
            else
            {
                // This branch repeats the SP710 branch step for step.
                var model1 = DataContext as SP395FactoryViewModel;
                if(model1 != null)
                {
                    await model1.ReadLogFile(SelectedList);
                    if (RecordFileList.Items.Count > 0)
                    {
                        var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                        if (border != null)
                        {
                            var scroll = border.Child as ScrollViewer;
                            if (scroll != null)
                            {
                                scroll.ScrollToEnd();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ReadLog_Click, but it reads a range set by the LogStartIndex and
        /// LogReadCount text boxes.
        /// </summary>
        private async void ReadPart_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as SP710FactoryViewModel;

            List<DataLogFile> SelectedList = null;
            // Both boxes need whole numbers before anything is read; otherwise the click does
            // nothing. Index and Count reach ReadLogFile unchecked.
            int Index;
            int Count;
            if (!int.TryParse(LogStartIndex.Text, out Index) || !int.TryParse(LogReadCount.Text, out Count))
            {
                return;
            }

            if (LogFilesList.SelectedItems.Count > 0)
            {
                SelectedList = new List<DataLogFile>();
                foreach (var item in LogFilesList.SelectedItems)
                {
                    SelectedList.Add(item as DataLogFile);
                }
            }

            if (model != null)
            {
                // With the boxes holding "10" and "5", the call is ReadLogFile(list, 10, 5).
                await model.ReadLogFile(SelectedList, Index, Count);
                if (RecordFileList.Items.Count > 0)
                {
                    var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                    if (border != null)
                    {
                        var scroll = border.Child as ScrollViewer;
                        if (scroll != null)
                        {
                            scroll.ScrollToEnd();
                        }
                    }
                }
            }
            else
            {
                var model1 = DataContext as SP395FactoryViewModel;
                if (model1 != null)
                {
                    await model1.ReadLogFile(SelectedList, Index, Count);
                    if (RecordFileList.Items.Count > 0)
                    {
                        var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                        if (border != null)
                        {
                            var scroll = border.Child as ScrollViewer;
                            if (scroll != null)
                            {
                                scroll.ScrollToEnd();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the grid gets a new data context and scrolls to the last of the rows already
        /// present.
        /// </summary>
        private void DataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RecordFileList.Items.Count > 0)
            {
                var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                if (border != null)
                {
                    var scroll = border.Child as ScrollViewer;
                    if (scroll != null)
                    {
                        scroll.ScrollToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Brings the selected record into view, anchored on the first column. Grids that are empty
        /// or have no columns are skipped, because Columns[0] would not exist.
        /// </summary>
        private void RecordFileList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if(sender == null || ! (sender is DataGrid))
            {
                return;
            }
            System.Windows.Controls.DataGrid scroll = sender as System.Windows.Controls.DataGrid;

            if (scroll.Items == null || scroll.Items.Count < 1)
            {
                return;
            }
            if (scroll.Columns.Count == 0)
            {
                return;
            }

            scroll.ScrollIntoView(scroll.SelectedItem, scroll.Columns[0]);

        }

        /// <summary>
        /// Resizing shifts which rows are visible, so the grid is scrolled back to its last row.
        /// </summary>
        private void RecordFileList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (RecordFileList.Items.Count > 0)
            {
                var border = VisualTreeHelper.GetChild(RecordFileList, 0) as Decorator;
                if (border != null)
                {
                    var scroll = border.Child as ScrollViewer;
                    if (scroll != null)
                    {
                        scroll.ScrollToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Only the first selected file is passed, and only when DataContext is the SP710 model.
        /// When nothing is selected, no call is made.
        /// </summary>
        private void LogFilesList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            List<DataLogFile> SelectedList = null;
            if (LogFilesList.SelectedItems.Count > 0)
            {
                SelectedList = new List<DataLogFile>();
                foreach (var item in LogFilesList.SelectedItems)
                {
                    SelectedList.Add(item as DataLogFile);
                }
                var model = DataContext as SP710FactoryViewModel;
                if(model != null)
                {
                    model.SelectChangeShowLogFile(SelectedList[0].FileName);
                }
            }

        }
    }
}
