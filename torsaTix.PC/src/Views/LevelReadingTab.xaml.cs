namespace torsaTix.PC.Views
{
    /// <summary>
    /// Reading tab of the level sensors: the reading, the volume and their chart.
    /// </summary>
    public partial class LevelReadingTab : ProbeChartTab
    {
        public LevelReadingTab()
        {
            InitializeComponent();
        }
    }
}
