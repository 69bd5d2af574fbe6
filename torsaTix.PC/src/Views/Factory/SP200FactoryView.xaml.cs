/*
 * Code-behind for the SP200 factory view: when its tab control loads, it calls OnLoaded on the
 * SP200FactoryViewModel held in DataContext, and it keeps the message box scrolled to its newest
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP200FactoryView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SP200FactoryView : UserControl
    {
        public SP200FactoryView()
        {
            InitializeComponent();
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SP200FactoryViewModel).OnLoaded();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Putting the caret at the end first means later text changes and the scroll both stay
            // at the bottom.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }
    }
}
