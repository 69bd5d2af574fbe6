/*
 * Chart tab for corrosion readings that turns a save-log checkbox into calls on its
 * CorrosionReadingViewModel. Ticking the box asks for a CSV file name only while the view model
 * has none, then calls ToggleSaveReading with true. Unticking clears LastSavedTime and calls it
 * with false. A chosen file name stays on the view model, so later ticks reuse it without showing
 * the dialog again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using torsaTix.Core.Helpers;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Helpers;
using torsaTix.PC.ViewModels;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// CorrosionReadingTab.xaml 的交互逻辑
    /// </summary>
    public partial class CorrosionReadingTab : ProbeChartTab
    {
        /// <summary>
        /// Null when DataContext is not a CorrosionReadingViewModel; the save handler returns early
        /// in that case.
        /// </summary>
        protected CorrosionReadingViewModel ViewModel => DataContext as CorrosionReadingViewModel;

        public CorrosionReadingTab()
        {
            InitializeComponent();
        }

        private void CorrosionReadingTab_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CorrosionReadingViewModel vm = DataContext as CorrosionReadingViewModel;
        }

        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SaveLog_OnChecked(object sender, RoutedEventArgs e)
        {
            if (e == null) return;
            if (!(sender is CheckBox checkBox) || ViewModel == null) return;
            // An indeterminate checkbox has no value, so it is ignored and only a definite checked
            // or unchecked state reaches the view model.
            if (!checkBox.IsChecked.HasValue) return;
            if (checkBox.IsChecked == true)
            {
                // 选择日志文件
                if (string.IsNullOrEmpty(ViewModel.FileName))
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    // Colons become spaces because Windows file names cannot contain them; for
                    // example ProductId "A:1" and SerialNum "7" give "A 1-7.csv".
                    dialog.FileName = $"{ViewModel.ProductId}-{ViewModel.SerialNum}.csv".Replace(':', ' ');
                    dialog.DefaultExt = ".csv";
                    dialog.Filter = "CSV (.csv)|*.csv";
                    bool? result = dialog.ShowDialog();
                    if (result == true)
                    {
                        ViewModel.FileName = dialog.FileName;
                    }
                    else
                    {
                        // Cancelling the dialog unticks the box and returns before
                        // ToggleSaveReading, so saving is not switched on while FileName is still
                        // empty.
                        checkBox.IsChecked = false;
                        return;
                    }
                }
            }
            else
                ViewModel.LastSavedTime = string.Empty;
            // Receives true only once a file name is known, or false after LastSavedTime has been
            // cleared.
            await ViewModel.ToggleSaveReading(checkBox.IsChecked.Value);
        }
    }
}
