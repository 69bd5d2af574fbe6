/*
 * Code-behind for the ST76x diagnosis control that loads its markup, exposes DataContext as an
 * ST76xDiagnosisViewModel (null for other types), and declares a link navigation handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Helpers;

namespace torsaTix.PC.Views
{
    public partial class ST76xDiagnosisControl : UserControl
    {
        protected ST76xDiagnosisViewModel ViewModel => DataContext as ST76xDiagnosisViewModel;

        public ST76xDiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
