/*
 * Code-behind for a tabbed view that asks the SP395 view model in its DataContext to run its load
 * step once the tab control loads.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP395View.xaml 的交互逻辑
    /// </summary>
    public partial class SP395View : UserControl
    {
        public SP395View()
        {
            InitializeComponent();
        }


        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SP395ViewModel).OnLoaded();
        }
    }
}
