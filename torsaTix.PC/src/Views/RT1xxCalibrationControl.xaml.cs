namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the RT1xx refractometers and RT5x amplifiers.
    /// </summary>
    public partial class RT1xxCalibrationControl : ProbeChartTab
    {
        public RT1xxCalibrationControl()
        {
            InitializeComponent();
        }
    }
}
