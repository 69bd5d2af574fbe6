/*
 * Settings control that, each time its DataContext changes to a CorrosionSettingViewModel, awaits
 * ReadPassword on the view model's PasswordVM and then sets HasPassword to false. Any exception
 * from this sequence is caught inside the handler, so it does not leave the async void method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.Helpers;
using torsaTix.Shared.ViewModels;

namespace torsaTix.PC.Views
{
    public partial class CorrosionSettingControl : UserControl
    {
        protected CorrosionSettingViewModel ViewModel => DataContext as CorrosionSettingViewModel;

        public CorrosionSettingControl()
        {
            InitializeComponent();
        }

        private async void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                try
                {
                    await ViewModel.PasswordVM.ReadPassword();
                    if (ViewModel.PasswordVM != null)
                    {
                        ViewModel.PasswordVM.HasPassword = false;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
