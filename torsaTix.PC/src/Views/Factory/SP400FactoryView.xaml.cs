/*
 * Keeps the MessageBox text box scrolled to its newest text, and passes the grid's Loaded event to
 * the SP400FactoryViewModel held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP400FactoryView.xaml
    /// </summary>
    public partial class SP400FactoryView : UserControl
    {
        public SP400FactoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moving the caret to the end before scrolling keeps each appended line in view.
        /// </summary>
        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }


        /// <summary>
        /// There is no first-load guard here, so OnLoaded runs on every Loaded event.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SP400FactoryViewModel).OnLoaded();
        }
    }
}
