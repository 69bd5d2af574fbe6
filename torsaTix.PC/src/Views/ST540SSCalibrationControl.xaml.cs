/*
 * Code-behind for an ST540SS calibration view, a ProbeChartTab whose view model is the bound
 * ST540SSCalibration.
 */
using System.Reactive.Linq;

using System.Windows.Controls;

using ReactiveUI;

using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// ST540SSCalibrationControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ST540SSCalibrationControl : ProbeChartTab
    {
        /// <summary>
        /// Null when DataContext holds another type.
        /// </summary>
        protected ST540SSCalibration ViewModel => DataContext as ST540SSCalibration;

        public ST540SSCalibrationControl()
        {
            InitializeComponent();
        }
    }
}
