/*
 * Code-behind for an ST530 calibration view, a ProbeChartTab whose view model is the bound
 * ST530Calibration.
 */
using System.Reactive.Linq;

using System.Windows.Controls;

using ReactiveUI;

using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// ST530CalibrationControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ST530CalibrationControl : ProbeChartTab
    {
        /// <summary>
        /// Null when DataContext holds another type.
        /// </summary>
        protected ST530Calibration ViewModel => DataContext as ST530Calibration;

        public ST530CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
