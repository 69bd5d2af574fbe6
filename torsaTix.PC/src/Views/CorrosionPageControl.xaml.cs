/*
 * Code-behind for a WPF user control that only loads its markup; it keeps no state and adds no
 * handlers, so its behaviour comes from the XAML and its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Helpers;
using torsaTix.PC.ViewModels;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// CorrosionPageControl.xaml 的交互逻辑
    /// </summary>
    public partial class CorrosionPageControl : UserControl
    {
        public CorrosionPageControl()
        {
            InitializeComponent();
        }
    }
}
