/*
 * WPF view code-behind that keeps its MessageBox text box scrolled to the newest text and passes
 * its load events to the SP910FactoryViewModel set as DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP910FactoryView.xaml
    /// </summary>
    public partial class SP910FactoryView : UserControl
    {
        public SP910FactoryView()
        {
            InitializeComponent();
        }


        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Putting the caret at the end before scrolling keeps the newest appended text in
            // view.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.SP910FactoryViewModel).OnLoaded();
        }

        /// <summary>
        /// Both the Grid and TabControl load handlers call OnLoaded.
        /// </summary>
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ViewModels.SP910FactoryViewModel).OnLoaded();
        }
    }
}
