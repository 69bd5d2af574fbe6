/*
 * Code-behind that keeps its message text box scrolled to the newest text and passes the control's
 * Loaded event to the factory view model.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP700FactoryView.xaml
    /// </summary>
    public partial class SP700FactoryView : UserControl
    {
        public SP700FactoryView()
        {
            InitializeComponent();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret is moved to the end before scrolling, so that each appended line stays in
            // view.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }

        /// <summary>
        /// DataContext must be a Sp700FactoryViewModel; otherwise the as-cast gives null and the
        /// call throws.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as Sp700FactoryViewModel).OnLoaded();
        }
    }
}
