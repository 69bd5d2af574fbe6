using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>Strapping table of a level sensor (opened from LevelSettingTab); reads the table when shown.</summary>
    [MvxWindowPresentation(Identifier = nameof(LevelStrappingTableWindow), Modal = true)]
    public partial class LevelStrappingTableWindow : MvxWindow<LevelStrappingTablePCViewModel>
    {
        public LevelStrappingTableWindow()
        {
            InitializeComponent();
        }

        private async void LevelStrappingTableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await ViewModel.StartPage();
        }
    }
}
