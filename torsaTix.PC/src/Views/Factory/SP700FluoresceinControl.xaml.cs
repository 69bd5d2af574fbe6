/*
 * Code-behind whose constructor only loads the control's XAML-defined content; it holds no state
 * and handles no events.
 */
using System.Windows;
using System.Windows.Controls;


namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP700FluoresceinControl.xaml
    /// </summary>
    public partial class SP700FluoresceinControl : UserControl
    {
        public SP700FluoresceinControl()
        {
            InitializeComponent();
        }

    }
}
