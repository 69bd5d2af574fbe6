/*
 * Code-behind for a tabbed factory view: when its tab control loads, it hands start-up to the
 * level sensor view model in its DataContext, and it keeps the message box scrolled to its newest
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// LevelSensorFactoryView.xaml 的交互逻辑
    /// </summary>
    public partial class LevelSensorFactoryView : UserControl
    {
        public LevelSensorFactoryView()
        {
            InitializeComponent();
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LevelSensorFactoryViewModel).OnLoaded();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret moves to the end before scrolling, so the box stays on its latest line as
            // text is added.
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }
    }
}
