namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the LT736 probes.
    /// </summary>
    public partial class LT736CalibrationControl : ProbeChartTab
    {
        public LT736CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
