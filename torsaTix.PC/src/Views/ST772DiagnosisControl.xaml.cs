/*
 * Code-behind for the ST772 diagnosis control: it loads its markup, exposes DataContext as a typed
 * ST772DiagnosisViewModel, and declares handlers for link navigation and for force 4 mA, force 20
 * mA and clear-force buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class ST772DiagnosisControl: UserControl
    {
        /// <summary>
        /// Null whenever DataContext is of any other type.
        /// </summary>
        protected ST772DiagnosisViewModel ViewModel => DataContext as ST772DiagnosisViewModel;

        public ST772DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }

        private void ButtonForce4mA_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonForce20mA_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonClearForce_OnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
