/*
 * WPF user control code-behind whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    public partial class SP700SysControl : UserControl
    {
        public SP700SysControl()
        {
            InitializeComponent();
        }
    }
}
