using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// Up to seven brix/custom pairs (WpfUserDialogsCoefficientFormulationViewModel); rows 6 and 7 appear through
    /// Add, and each edit re-checks its row.
    /// </summary>
    public partial class CoefficientFormulationwindow : Window
    {
        public CoefficientFormulationwindow()
        {
            InitializeComponent();
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e) => DialogInput.TextChanged(sender);
    }
}
