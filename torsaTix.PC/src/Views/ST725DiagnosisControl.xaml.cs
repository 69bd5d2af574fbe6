/*
 * Code-behind for the ST725 diagnosis control that loads its markup, exposes DataContext as an
 * ST725DiagnosisViewModel (null for other types), and declares a link navigation handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST725DiagnosisControl
    {
        protected ST725DiagnosisViewModel ViewModel => DataContext as ST725DiagnosisViewModel;

        public ST725DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
