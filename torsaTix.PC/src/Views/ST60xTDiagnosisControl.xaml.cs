/*
 * Code-behind for the ST60xT diagnosis control that loads its markup, exposes DataContext as an
 * ST60xTDiagnosisViewModel (null for other types), and declares a link navigation handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST60xTDiagnosisControl
    {
        protected ST60xTDiagnosisViewModel ViewModel => DataContext as ST60xTDiagnosisViewModel;

        public ST60xTDiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
