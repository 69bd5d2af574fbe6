/*
 * Code-behind for a WPF view that keeps its message box scrolled to the latest text and hands the
 * Loaded event to its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP380PFactoryView.xaml
    /// </summary>
    public partial class SP380PFactoryView : UserControl
    {
        public SP380PFactoryView()
        {
            InitializeComponent();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret moves to the end first, so each text change leaves the newest text
            // visible.
            this.MessageBox.SelectionStart = this.MessageBox.Text.Length;
            this.MessageBox.ScrollToEnd();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ViewModels.SP380PFactoryViewModel).OnLoaded();
        }
    }
}
