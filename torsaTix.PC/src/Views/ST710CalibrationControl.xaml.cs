using System.Windows;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the ST710 pH probe, and of the ST712 pH/ORP probe, whose view model adds only the ORP curve.
    /// </summary>
    public partial class ST710CalibrationControl : ProbeChartTab
    {
        protected ST710Calibration ViewModel => DataContext as ST710Calibration;

        public ST710CalibrationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ST710 returns its chart instead of storing it in ChartModel, so the returned one is stored for the binding.
        /// </summary>
        private void Control_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null && ViewModel.ChartModel == null)
                ViewModel.ChartModel = ViewModel.CreateChartModel();
        }
    }
}
