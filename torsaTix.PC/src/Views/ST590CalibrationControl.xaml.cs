/*
 * Probe chart tab for ST590 calibration that loads its markup and exposes DataContext as an
 * ST590Calibration, or null otherwise.
 */
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST590CalibrationControl: ProbeChartTab
    {
        protected ST590Calibration ViewModel => DataContext as ST590Calibration;

        public ST590CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
