/*
 * Calibration tab that turns button clicks into confirmed, long-running probe operations. Each
 * action first asks a yes/no question, then runs a view-model task inside the modal progress
 * dialog. It reads PercentComplete afterwards, and any value below 100 counts as failure. The four
 * range buttons share one handler that maps the clicked button to a range string.
 * SetMeasurementRange runs the view model's range setup task first and pushes the parsed value to
 * the probe only after that task reaches 100.
 */
using System.Windows;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// HM1500CalibrationControl.xaml 的互動邏輯
    /// </summary>
    public partial class HM1500CalibrationControl : ProbeChartTab
    {
        /// <summary>
        /// Null when DataContext is unset or holds another type; the data-context handler checks
        /// for that before use.
        /// </summary>
        protected HM1500Calibration ViewModel => DataContext as HM1500Calibration;

        public HM1500CalibrationControl()
        {
            InitializeComponent();
        }

        private void ButtonAutoSetup_OnClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(ViewModel.SuretoAutoSetup, Properties.Resources.G_AutoSetup, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // ProgressDialog.Show blocks until the modal dialog closes, so PercentComplete
                // here is the final value the task reported.
                var vm = WpfUserDialog.ProgressDialog.Show(ViewModel.AutoSetupAsync, Properties.Resources.ST500CalibrationControl_Str_38_0_1).PercentComplete;
                if (vm < 100)
                {
                    MessageBox.Show(Properties.Resources.ST500CalibrationControl_Str_41_0_2, Properties.Resources.G_AutoSetup, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show(Properties.Resources.ST500CalibrationControl_Str_43_0_4, Properties.Resources.G_AutoSetup, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void SetToXX_onClick(object sender, RoutedEventArgs e)
        {
            // Matches by reference against the named buttons; a sender that matches none of them
            // does nothing. Example: a click on set500button passes "500", which later parses to
            // 500.
            if (set100button == sender)
            {
                SetMeasurementRange("100");
            } else if (set200button == sender)
            {
                SetMeasurementRange("200");
            } else if (set500button == sender)
            {
                SetMeasurementRange("500");
            } else if (set800button == sender)
            {
                SetMeasurementRange("800");
            }
        }

        private void SetMeasurementRange(string rangeValue)
        {
            // The range string is appended to the resource text, so the prompt ends with the
            // chosen value, such as "...800".
            if (MessageBox.Show(Properties.Resources.HM1500CalibrationControl_Str_72_0_6 + rangeValue, Properties.Resources.HM1500CalibrationControl_MeasRangeSetHeader, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                var vm = WpfUserDialog.ProgressDialog.Show(ViewModel.MeasuremengRangeSetupAsync, Properties.Resources.HM1500CalibrationControl_Str_76_0_8).PercentComplete;
                if (vm < 100)
                {
                    MessageBox.Show(Properties.Resources.HM1500CalibrationControl_Str_78_0_9, Properties.Resources.HM1500CalibrationControl_MeasRangeSetHeader, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Runs only after the setup task reported 100. Each of the four strings the
                // handler passes parses within the ushort range.
                ViewModel.SetMeasurementRangeValue2Probe(ushort.Parse(rangeValue));
                MessageBox.Show(Properties.Resources.HM1500CalibrationControl_Str_82_0_11, Properties.Resources.HM1500CalibrationControl_MeasRangeSetHeader, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Control_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only relabels the slope control when a view model is present and mid-high slope is
            // enabled; otherwise the XAML label stays as it is.
            if (ViewModel != null && ViewModel.IsMidHighSlopeEnabled)
            {
                Slope.Content = Properties.Resources.ST500CalibrationControl_Str_50_0_6;
            }
        }
    }
}
