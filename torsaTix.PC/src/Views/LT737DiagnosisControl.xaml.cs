/*
 * Code-behind that loads the control's XAML and reads its DataContext through an as-cast, so
 * ViewModel gives null unless the DataContext is of that view model type.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// LT737DiagnosisControl.xaml 的互動邏輯
    /// </summary>
    public partial class LT737DiagnosisControl : UserControl
    {
        protected LT737DiagnosisViewModel ViewModel => this.DataContext as LT737DiagnosisViewModel;

        public LT737DiagnosisControl()
        {
            InitializeComponent();
        }

        private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {

        }
    }
}
