/*
 * Probe chart tab for ST750 calibration that loads its markup and exposes DataContext as an
 * ST750Calibration, or null otherwise.
 */
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST750CalibrationControl: ProbeChartTab
    {
        protected ST750Calibration ViewModel => DataContext as ST750Calibration;

        public ST750CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
