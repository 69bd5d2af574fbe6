/*
 * WPF user control code-behind that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    public partial class SP700PtsaControl : UserControl
    {
        public SP700PtsaControl()
        {
            InitializeComponent();
        }
    }
}
