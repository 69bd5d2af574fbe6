/*
 * Code-behind for a tabbed factory view that asks the SP350 view model in its DataContext to start
 * up once the tabs load.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;
using torsaTix.Rn4020;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP350FactoryView.xaml 的交互逻辑
    /// </summary>
    public partial class SP350FactoryView : UserControl
    {
        public SP350FactoryView()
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
            (DataContext as SP350FactoryViewModel).OnLoaded();
        }
    }
}
