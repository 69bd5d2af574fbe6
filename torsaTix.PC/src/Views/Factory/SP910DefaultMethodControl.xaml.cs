/*
 * WPF user control code-behind whose constructor only builds the content declared in XAML.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    public partial class SP910DefaultMethodControl : UserControl
    {
        public SP910DefaultMethodControl()
        {
            InitializeComponent();
        }
    }
}
