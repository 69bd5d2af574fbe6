/*
 * Tracks whether the password stored on a device still has to be entered. ReadPassword loads that
 * password through the Modbus master and sets HasPassword when it is nonzero, except for radar
 * level sensors, which are never asked. EnterPasswordCommand prompts for a number and clears
 * HasPassword on a match. ReadPassword should run before the command, since DevicePassword starts
 * at 0.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using torsaTix.Modbus;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    public class PasswordVM : MvxViewModel
    {
        #region Fields
        #region HasPassword
        public bool HasPassword
        {
            get
            {
                return this._hasPassword;
            }
            set
            {
                if (this._hasPassword == value)
                {
                    return;
                }
                this._hasPassword = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.HasPassword);
            }
        }
        private bool _hasPassword;
        #endregion
        #region EnterPasswordCommand
        public MvxAsyncCommand EnterPasswordCommand
        {
            get
            {
                return this._enterPasswordCommand;
            }
            set
            {
                if (object.Equals(this._enterPasswordCommand, value))
                {
                    return;
                }
                this._enterPasswordCommand = value;
                this.RaisePropertyChanged(PropertyChangedEventArgsCache.EnterPasswordCommand);
            }
        }
        private MvvmCross.Commands.MvxAsyncCommand _enterPasswordCommand;
        #endregion
        /// <summary>
        /// Stays 0 until ReadPassword runs; a stored value of 0 leaves HasPassword false.
        /// </summary>
        public uint DevicePassword = 0;
        private ModbusRtuMaster Master;
        private ProductId Id;
        #endregion
        #region Ctor
        public PasswordVM(ModbusRtuMaster master,ProductId id)
        {
            this.Master = master;
            this.Id = id;
            // HasPassword starts true, so entry is treated as required until ReadPassword decides
            // otherwise.
            this.HasPassword = true;
            this._dialogs = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            this.EnterPasswordCommand = new MvvmCross.Commands.MvxAsyncCommand(this.EnterPasswordTask);

        }

        #endregion
        #region ReadPassword
        public async Task ReadPassword()
        {
            using (this._dialogs.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                this.DevicePassword = await this.Master.ReadPassword(this.Id);
            }
            // For example, a stored 1234 sets HasPassword and 0 clears it. The radar check below
            // then overrides either result.
            this.HasPassword = this.DevicePassword != 0;
            if (this.Id.IsRadarLevelSensor())
            {
                this.HasPassword = false;
            }
        }
        #endregion
        #region EnterPasswordTask
        private async Task EnterPasswordTask()
        {
            // Prompts for numeric input with an empty placeholder. A cancelled prompt returns
            // without any message.
            var msg = await this._dialogs.PromptAsync(Resources.Resources.PasswordVM_Diaglog_EnterPwd, null, null, null, "", Acr.UserDialogs.InputType.Number);
            if (msg.Ok)
            {
                uint v;
                // Input that is not a valid uint, such as an empty string or a number above
                // 4294967295, fails TryParse and gets the same incorrect-password alert as a wrong
                // number.
                if (uint.TryParse(msg.Text, out v) && v == this.DevicePassword)
                {
                    this.HasPassword = false;
                }
                else
                {
                    await this._dialogs.AlertAsync(Resources.Resources.PasswordVM_Diaglog_IncorrectPwd);
                }
            }
        }
        #endregion
        #region 成员
        private Acr.UserDialogs.IUserDialogs _dialogs;

        #endregion
    }
}
