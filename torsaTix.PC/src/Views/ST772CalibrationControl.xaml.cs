/*
 * Probe chart tab for ST772 calibration that loads its markup and exposes DataContext as an
 * ST772Calibration, or null otherwise.
 */
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST772CalibrationControl: ProbeChartTab
    {
        protected ST772Calibration ViewModel => DataContext as ST772Calibration;

        public ST772CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
