/*
 * Code-behind for the SP7X/9X datalog view. It turns the ListView's selected LogFileName items
 * into a list and hands it to the view model, either to read through ExportCommand or to delete.
 * The export button saves the view model's current log file to a CSV path chosen by the user.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Interaction logic for Sp7X9XDatalogView.xaml
    /// </summary>
    public partial class Sp7X9XDatalogView : UserControl
    {
        public Sp7X9XDatalogView()
        {
            InitializeComponent();
        }

        protected Core.ViewModels.Sp7X9XDatalogXFViewModel ViewModel =>
            DataContext as Core.ViewModels.Sp7X9XDatalogXFViewModel;

        private void ListView_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void ReadDatalogButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Stays null rather than becoming an empty list when nothing is selected.
            // ExportCommand receives that null.
            List<LogFileName> logFileNames = null;
            if (LogFileNameListView.SelectedItems.Count > 0)
            {
                logFileNames = new List<LogFileName>();
                foreach (var selected in LogFileNameListView.SelectedItems)
                {
                    // The `as` cast adds a null entry for any selected item that is not a
                    // LogFileName.
                    LogFileName logFileName = selected as LogFileName;
                    logFileNames.Add(logFileName);
                }
            }

            ViewModel.ExportCommand.Execute(logFileNames);
        }

        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing to export until the file view model has a LogFileName.
            if (ViewModel.SpDatalogFileXFViewModel.LogFileName == null)
                return;

            // The suggested name joins ProductId and the log's FileName with a hyphen and adds
            // ".csv".
            var dlg = new SaveFileDialog
            {
                FileName          = $"{ViewModel.ProductId}-{ViewModel.SpDatalogFileXFViewModel.LogFileName.FileName}.csv",
                DefaultExt       = ".csv",
                Filter           = "CSV (.csv)|*.csv"
            };

            var result = dlg.ShowDialog();

            // ShowDialog returns bool?. Cancel or close gives false or null, and nothing is
            // written.
            if (result == true)
            {
                var filename = dlg.FileName;
                ViewModel.SpDatalogFileXFViewModel.WriteCsvFile(filename);
            }
        }

        /// <summary>
        /// async void, so any exception from DeleteLogFile is raised on the UI dispatcher rather
        /// than returned to a caller.
        /// </summary>
        private async void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (LogFileNameListView.SelectedItems.Count > 0)
            {
                var logFileNames = new List<LogFileName>();
                foreach (var selected in LogFileNameListView.SelectedItems)
                {
                    LogFileName logFileName = selected as LogFileName;
                    logFileNames.Add(logFileName);
                }

                if (logFileNames.Count > 0)
                {
                    // Only the first selected file is passed to DeleteLogFile, even when several
                    // are selected.
                    await ViewModel.DeleteLogFile(logFileNames[0]);
                }
            }
        }
    }
}
