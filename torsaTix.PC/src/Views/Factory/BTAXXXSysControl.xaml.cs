/*
 * Code-behind for a system panel that only builds the control from its XAML.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// BTAXXXSysControl.xaml 的交互逻辑
    /// </summary>
    public partial class BTAXXXSysControl : UserControl
    {
        public BTAXXXSysControl()
        {
            InitializeComponent();
        }
    }
}
