/*
 * Code-behind for a tabbed factory view that asks the SP395 factory view model in its DataContext
 * to start up once the tabs load.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP395FactoryView.xaml 的交互逻辑
    /// </summary>
    public partial class SP395FactoryView : UserControl
    {
        public SP395FactoryView()
        {
            InitializeComponent();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret moves to the end before scrolling, so the newest appended text stays
            // visible.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }


        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SP395FactoryViewModel).OnLoaded();
        }
    }
}
