/*
 * Code-behind for an ST530 diagnosis view that exposes its bound ST530DiagnosisViewModel and
 * declares a handler for a link's navigation request.
 */
using System.Windows.Navigation;

using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// ST530DiagnosisControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ST530DiagnosisControl
    {
        /// <summary>
        /// Yields null unless DataContext is an ST530DiagnosisViewModel.
        /// </summary>
        protected ST530DiagnosisViewModel ViewModel => DataContext as ST530DiagnosisViewModel;

        public ST530DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
