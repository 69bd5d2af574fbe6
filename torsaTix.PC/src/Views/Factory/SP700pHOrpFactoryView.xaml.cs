/*
 * Factory view code-behind that keeps its MessageBox log scrolled to the newest text and, once
 * loaded, passes startup to its view model's OnLoaded.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory {
    /// <summary>
    /// Interaction logic for SP700pHOrpFactoryView.xaml
    /// </summary>
    public partial class SP700pHOrpFactoryView : UserControl {

        public SP700pHOrpFactoryView() {
            InitializeComponent();
        }

        private void MessageBox_OnTextChanged(
            object sender, TextChangedEventArgs e) {
            // The caret moves to the end before scrolling, so the newest text stays in view.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }

        /// <summary>
        /// Expects DataContext to already be an SP700pHOrpFactoryViewModel.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            (DataContext as SP700pHOrpFactoryViewModel).OnLoaded();
        }
    }
}
