/*
 * Probe chart tab for ST60xT calibration that loads its markup and exposes DataContext as an
 * ST60xTCalibration, or null otherwise.
 */
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST60xTCalibrationControl: ProbeChartTab
    {
        protected ST60xTCalibration ViewModel => DataContext as ST60xTCalibration;

        public ST60xTCalibrationControl()
        {
            InitializeComponent();
        }
    }
}
