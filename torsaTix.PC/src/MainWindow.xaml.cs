using System.Windows;

namespace torsaTix.PC
{
    /// <summary>
    /// The program's window; the presenter puts the MainView (for MainViewModel) in its content.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
