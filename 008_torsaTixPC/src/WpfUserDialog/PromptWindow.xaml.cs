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
    }
}
