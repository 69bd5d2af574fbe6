/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    public partial class SP910ColorLedControl : UserControl
    {
        public SP910ColorLedControl()
        {
            InitializeComponent();
        }
    }
}
