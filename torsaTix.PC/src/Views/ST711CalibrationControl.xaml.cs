namespace torsaTix.PC.Views
{
    /// <summary>
    /// Calibration tab of the ST711 ORP probe.
    /// </summary>
    public partial class ST711CalibrationControl : ProbeChartTab
    {
        public ST711CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
