/*
 * Code-behind for the SP360 factory view: when the control loads, it calls OnLoaded on the
 * SP360FactoryViewModel in DataContext, and it keeps the message box scrolled to its newest text.
 */
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP360FactoryView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SP360FactoryView : UserControl
    {
        public SP360FactoryView()
        {
            InitializeComponent();
        }

        private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToEnd();
        }

        /// <summary>
        /// DataContext must already hold an SP360FactoryViewModel, or the cast yields null and the
        /// call throws.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SP360FactoryViewModel).OnLoaded();
        }
    }
}
