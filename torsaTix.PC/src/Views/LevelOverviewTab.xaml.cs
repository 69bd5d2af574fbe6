using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Overview tab of the level sensors: distance, level and tank volumes.
    /// </summary>
    public partial class LevelOverviewTab : UserControl
    {
        public LevelOverviewTab()
        {
            InitializeComponent();
        }
    }
}
