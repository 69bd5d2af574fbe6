/*
 * Code-behind for a user control that only loads its XAML-defined layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// BTA100PageView.xaml 的互動邏輯
    /// </summary>
    public partial class BTA100PageView : UserControl
    {
        public BTA100PageView()
        {
            InitializeComponent();
        }
    }
}
