namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the LT635 turbidity and suspended-solids probes.
    /// </summary>
    public partial class LT635CalibrationControl : ProbeChartTab
    {
        public LT635CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
