/*
 * Code-behind for a diagnosis control that loads its XAML and exposes its DataContext as the typed
 * view model, which is null whenever the DataContext holds any other type.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// LT736DiagnosisControl.xaml 的互動邏輯
    /// </summary>
    public partial class LT736DiagnosisControl : UserControl
    {
        protected LT736DiagnosisViewModel ViewModel => this.DataContext as LT736DiagnosisViewModel;

        public LT736DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
