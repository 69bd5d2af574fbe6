/*
 * Probe chart tab for ST725 calibration that loads its markup and exposes DataContext as an
 * ST725Calibration, or null otherwise.
 */
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST725CalibrationControl: ProbeChartTab
    {
        protected ST725Calibration ViewModel => DataContext as ST725Calibration;

        public ST725CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
