namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the ST720 conductivity probes.
    /// </summary>
    public partial class ST720CalibrationControl : ProbeChartTab
    {
        public ST720CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
