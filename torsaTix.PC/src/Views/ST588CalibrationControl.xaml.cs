/*
 * Code-behind for an ST588 calibration view, a ProbeChartTab whose view model is the bound
 * ST588Calibration.
 */
using System.Reactive.Linq;

using System.Windows.Controls;

using ReactiveUI;

using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// ST588CalibrationControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ST588CalibrationControl : ProbeChartTab
    {
        /// <summary>
        /// Null when DataContext holds another type.
        /// </summary>
        protected ST588Calibration ViewModel => DataContext as ST588Calibration;

        public ST588CalibrationControl()
        {
            InitializeComponent();
        }
    }
}
