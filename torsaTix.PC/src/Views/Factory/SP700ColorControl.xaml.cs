/*
 * Code-behind that only loads the control's XAML-defined content in its constructor and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP700ColorControl.xaml
    /// </summary>
    public partial class SP700ColorControl : UserControl
    {
        public SP700ColorControl()
        {
            InitializeComponent();
        }
    }
}
