/*
 * Code-behind for an RT1xx diagnosis view that exports device readings and spectrum data to CSV
 * files and clears the device database. Each handler takes its data and message texts from the
 * view model bound as DataContext. It runs a view model command or task through ProgressDialog and
 * picks a message box by whether the returned PercentComplete reached 100. The data export then
 * calls ResumeReading, and both exports write the view model's CSV text to the chosen path once
 * the message has been shown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Acr.UserDialogs;

using Microsoft.Win32;

using torsaTix.Core.ViewModels;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;

using MvvmCross;

namespace torsaTix.PC.Views
{
    public partial class RT1xxDiagnosisControl
    {
        /// <summary>
        /// The `as` cast yields null when DataContext holds any other type, so every handler below
        /// needs an RT1xxDiagnosisViewModel to be bound before a button is clicked.
        /// </summary>
        protected RT1xxDiagnosisViewModel ViewModel => DataContext as RT1xxDiagnosisViewModel;

        public RT1xxDiagnosisControl()
        {
            this.InitializeComponent();
        }

        private async void Button_ClickAsync(object sender, RoutedEventArgs e)
        {
            // The suggested name joins product id and serial number and turns every colon into a
            // hyphen, since Windows file names cannot contain colons; product "X" with serial
            // "12:34" gives "X-12-34.csv".
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = $"{ViewModel.ProductId}-{ViewModel.SerialNum}.csv".Replace(':', '-'),
                DefaultExt = ".csv",
                Filter = "CSV (.csv)|*.csv"
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Runs ReceiveDataCommand under a progress dialog owned by this control; the
                // returned object's PercentComplete and ErrorCode decide which message follows.
                var p = ProgressDialog.Show(ViewModel.ReceiveDataCommand, ViewModel.ProgressMessage, "", this, "Visible");

                // Save document
                if (p.PercentComplete <= 99)
                {
                    // Below 100 percent, an ErrorCode of -1 selects the cancel message and any
                    // other code selects the export error message; both paths resume reading with
                    // true.
                    if (p.ErrorCode == -1)
                    {
                        MessageBox.Show(ViewModel.ExportFileCancelMessage, ViewModel.ProgressMessage,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        await ViewModel.ResumeReading(true);
                    }
                    else
                    {
                        MessageBox.Show(ViewModel.ExportErrorMessage, ViewModel.ProgressMessage,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    await ViewModel.ResumeReading(true);
                }
                else
                {
                    MessageBox.Show(ViewModel.ExportFileMessage, ViewModel.ProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    // Only a run that reached 100 percent resumes reading with false.
                    await ViewModel.ResumeReading(false);
                }
                // Once a path was chosen, the CSV text is written on every branch, including runs
                // that stopped below 100 percent.
                File.WriteAllText(dlg.FileName, ViewModel.GetCsvString());
            }
        }

        /// <summary>
        /// Exports spectrum data; an error message is shown when progress did not reach 100.
        /// </summary>
        private async void Button_CCDClickAsync(object sender, RoutedEventArgs e)
        {
            // The colon replacement runs before the fixed suffix is appended, so "X" and "12:34"
            // give "X-12-34 Spectrum Data.csv".
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = $"{ViewModel.ProductId}-{ViewModel.SerialNum}".Replace(':', '-') + " Spectrum Data.csv",
                DefaultExt = ".csv",
                Filter = "CSV (.csv)|*.csv"
            };

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Spectrum data comes from ReceiveCCDCommand; no ErrorCode check or ResumeReading
                // call follows, so any result below 100 percent shows the export error message.
                var p = ProgressDialog.Show(ViewModel.ReceiveCCDCommand, ViewModel.ProgressMessage, "", this, "Hidden");

                // Save document
                if (p.PercentComplete <= 99)
                {
                    MessageBox.Show(ViewModel.ExportErrorMessage, ViewModel.ProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(ViewModel.ExportFileMessage, ViewModel.ProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The text comes from GetCCDString and is written whichever message was shown.
                File.WriteAllText(dlg.FileName, ViewModel.GetCCDString());
            }
        }

        private async void ClearDataBase_Click(object sender, RoutedEventArgs e)
        {
            // The prompt takes masked input and can be cancelled; OnTextChanged re-evaluates
            // validity as the entry changes.
            var promptConfig = new PromptConfig
            {
                IsCancellable = true,
                OkText = Properties.Resources.G_OK,
                InputType = InputType.Password,
                Title = ViewModel.RT100Title,
                Message = ViewModel.RT100ClearDataBaseMessage,
                OnTextChanged = args =>
                {
                    // Null input is invalid, and any other entry is valid only when it equals
                    // "yes" exactly; string equality is ordinal and case-sensitive, so "Yes" or "
                    // yes" are rejected.
                    if (args.Value != null)
                    {
                        string value;
                        try
                        {
                            value = Convert.ToString(args.Value);

                            args.IsValid = value == "yes";
                        }
                        catch (FormatException)
                        {
                            args.IsValid = false;
                        }
                    }
                    else
                    {
                        args.IsValid = false;
                    }
                }
            };
            // Show clear database prompt
            var promptResult = await Mvx.Resolve<IUserDialogs>().PromptAsync(promptConfig);

            // Nothing is cleared unless the prompt is confirmed with OK, and cancelling skips the
            // task entirely.
            if (promptResult.Ok)
            {
                // ClearDataBaseTask runs under the progress dialog; a result below 100 percent
                // shows ResetMessage and a complete one shows EffectMessage.
                var p = ProgressDialog.Show(ViewModel.ClearDataBaseTask, ViewModel.ProgressMessage, "", this, "Hidden");

                if (p.PercentComplete <= 99)
                {
                    MessageBox.Show(ViewModel.ResetMessage, ViewModel.ProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(ViewModel.EffectMessage, ViewModel.ProgressMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
