/*
 * Modal WPF window for a ConnectBleViewModel, shown by MvvmCross under its own class name as
 * identifier; construction only loads its markup.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views
{
    [MvxWindowPresentation(Identifier = nameof(ConnectBleWindow), Modal = true)]
    public partial class ConnectBleWindow : MvxWindow<ConnectBleViewModel>
    {
        public ConnectBleWindow()
        {
            InitializeComponent();
        }
    }
}
