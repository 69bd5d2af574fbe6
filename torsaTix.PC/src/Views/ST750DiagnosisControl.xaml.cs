/*
 * Code-behind for the ST750 diagnosis control that loads its markup, exposes DataContext as an
 * ST750DiagnosisViewModel (null for other types), and declares a link navigation handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST750DiagnosisControl
    {
        protected ST750DiagnosisViewModel ViewModel => DataContext as ST750DiagnosisViewModel;

        public ST750DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
