using System.Windows;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// PromptWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PromptWindow : Window
    {
        /// <summary>
        /// Its behaviour lives in WpfUserDialogsPromptViewModel.
        /// </summary>
        public PromptWindow()
        {
            InitializeComponent();
        }

        // The caller's validator runs on each change of the text, which enables OK.
        private void PlaceHolder_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) =>
            ((System.Windows.Input.ICommand)(DataContext as ViewModels.WpfUserDialogsPromptViewModel)?.PlaceHolderChangedCommand)?.Execute(null);
    }
}
