/*
 * Code-behind for a level settings tab. On each data context change it reads the password state
 * and then clears its flag. It also opens a strapping table view through navigation, and runs a
 * settings write task behind a progress dialog before reporting the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmCross;
using MvvmCross.Navigation;
using torsaTix.Core.ViewModels.Level;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;
using Resources = torsaTix.PC.Properties.Resources;

namespace torsaTix.PC.Views
{
	/// <summary>
	///     LevelSettingTab.xaml 的交互逻辑
	/// </summary>
	public partial class LevelSettingTab : UserControl
	{
		protected LevelSettingViewModel ViewModel =>
			DataContext as LevelSettingViewModel;

		public LevelSettingTab()
		{
			InitializeComponent();
		}
		private async void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ViewModel != null)
			{
				await ViewModel.PasswordVM.ReadPassword();
				// ViewModel is read again here because the data context can change while
				// ReadPassword is awaited.
				if (ViewModel != null && ViewModel.PasswordVM != null)
				{
					ViewModel.PasswordVM.HasPassword = false;
				}
			}
		}

		private async void Strapping_ClickAsync(object sender, RoutedEventArgs e)
		{
			var viewModel = new LevelStrappingTablePCViewModel(ViewModel);

			var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

			await navigationService.Navigate(viewModel);
		}

		private void ButtonWriteModebus_OnClick(object sender, RoutedEventArgs e)
		{
			var progressDialog = ProgressDialog.Show(ViewModel.CommSettingsTask, Properties.Resources.ProbeSettingControl_Str_38_0_0, "", this, "Hidden");

			// The message is chosen from PercentComplete after Show returns: 99 or above shows
			// ResetMessage, anything lower shows EffectMessage.
			if(progressDialog.PercentComplete >= 99)
			{
				MessageBox.Show(ViewModel.ResetMessage, Properties.Resources.LevelDatalogTab_Str_33_0_0,
								MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				MessageBox.Show(ViewModel.EffectMessage,
					Properties.Resources.LevelDatalogTab_Str_33_0_0, MessageBoxButton.OK, MessageBoxImage.Information);

			}
		}
	}
}
