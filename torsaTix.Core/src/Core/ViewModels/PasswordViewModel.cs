/*
 * Drives a page that reads a device's numeric password over Modbus RTU, lets the user set a new
 * one, and asks a cloud upload service to reset it. Prepare copies the product name and serial
 * number from the page parameter and loads the stored account's email and name. ViewAppeared then
 * runs StartPage, which reads DevicePassword and sets HasOriginalPassword and PasswordHint.
 * SetPasswordCommand checks the typed original password against DevicePassword, so the
 * original-password check only has a value to compare once StartPage has run. ResetPassword sends
 * the product type, serial number, user, email and current device password as JSON and reports the
 * reply in an alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using torsaTix.Core.Helpers;
using torsaTix.Core.Resources;
using torsaTix.Modbus;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using torsaTix.Cloud;
using System.Threading;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// ViewModel for the password page
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class PasswordViewModel : DevicePageViewModel
    {
        #region Fields

        /// <summary>
        /// Dialog service
        /// </summary>
        private readonly IUserDialogs _dialogs;

        /// <summary>
        /// Device password
        /// </summary>
        protected uint DevicePassword;

        /// <summary>
        /// Pruduct type
        /// </summary>
        private string _pruductType;

        /// <summary>
        /// Serial number
        /// </summary>
        private string _serialNumber;

        /// <summary>
        /// True if current device has password
        /// </summary>
        private bool _hasOriginalPassword;

        /// <summary>
        /// Original password
        /// </summary>
        private string _originalPassword;

        /// <summary>
        /// New password
        /// </summary>
        private string _newPassword;

        /// <summary>
        /// Confirm new password
        /// </summary>
        private string _confirmPassword;

        /// <summary>
        /// Account name, taken from the stored account's "name" property by loadAccountAsync and
        /// sent as User in the reset request.
        /// </summary>
        private string _user;

        /// <summary>
        /// Account email, taken from the stored account's "email" property by loadAccountAsync and
        /// sent as Email in the reset request.
        /// </summary>
        private string _email;

        /// <summary>
        /// Four-digit text shown as a hint; it starts as "0000", and StartPage replaces it with the
        /// 1-based position of DevicePassword in Passcode.
        /// </summary>
        private string _passwordHint;

        /// <summary>
        /// Set password command
        /// </summary>
        private MvxAsyncCommand _setPasswordCommand;

        /// <summary>
        /// Command that asks the cloud service to reset the device password.
        /// </summary>
        private MvxAsyncCommand _resetPassword;
        #endregion

        #region Properties
        /// <summary>
        /// Read from ModbusRtuDevice on each access; both the password read in StartPage and the
        /// write in SetCommandTask go through it.
        /// </summary>
        protected ModbusRtuMaster Master => ModbusRtuDevice.ModbusRtuMaster;


        /// <summary>
        /// Potential password
        /// </summary>
        protected uint[] Passcode =
        {
            /* PASSCODE_TABLE_PLACEHOLDER */
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordViewModel"/> class. 
        /// </summary>
        /// <param name="service">Navigation service</param>
        /// <param name="dialogs">Dialog service</param>
        public PasswordViewModel(IMvxNavigationService service, IUserDialogs dialogs) : base(service)
        {
            _dialogs = dialogs;
            SetPasswordCommand = new MvxAsyncCommand(SetCommandTask);
            // "0000" is also what StartPage produces when the device password is not found in
            // Passcode.
            PasswordHint = "0000";
            ResetPassword = new MvxAsyncCommand(async () =>
            {
                // Only the first account stored for the cloud service is used; no account, or one
                // without an "email" property, ends the command with no request and no alert.
                var user = (await SecureStorageAccountStore.FindAccountsForServiceAsync(UserXFViewModel.PelvorixCloudOAuthServiceid)).FirstOrDefault();
                string email = "";
                if (user != null)
                    if (user.Properties.ContainsKey("email"))
                        email = user.Properties["email"];
                    else return;
                else return;
                // The model's fields come from the page parameter and from the User and Email
                // properties filled by loadAccountAsync.
                var resetModel = new ResetPassword();
                resetModel.ProductType = PageParam.ProductName;
                resetModel.SerialNumber = PageParam.SerialNum;
                resetModel.User = User;
                resetModel.Email = Email;
                // "D4" pads to at least four digits, so 42 becomes "0042", while a value above
                // 9999 keeps all its digits.
                resetModel.Password = DevicePassword.ToString("D4");
                var response = "";
                // Null properties are left out of the JSON, so a null User or Email is absent from
                // the body rather than sent as null.
                var jsonDatapiece = JsonConvert.SerializeObject(resetModel, Formatting.Indented, new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                });
                // The request is cancelled after 10000 ms, or sooner if the user cancels the
                // loading dialog, which calls Cancel on this same source.
                var cancellationToken = new CancellationTokenSource(10000);
                using (_dialogs.Loading(Resources.Resources.PasswordViewModel_Dialog_CommServerLoadingText, () => cancellationToken.Cancel()))
                {
                    var uploadService = new UploadService();
                    try
                    {
                        // The third argument joins product type and serial number with an
                        // underscore. Any exception leaves response empty, so no alert follows.
                        response = await uploadService.ResetPassword(jsonDatapiece, cancellationToken.Token, resetModel.ProductType + "_" + resetModel.SerialNumber);
                    }
                    catch (Exception)
                    {
                    }
                }
                // An empty response gives no alert; a reply containing "detail" is reported as a
                // failure, and any other non-empty reply as a success.
                if (!string.IsNullOrEmpty(response))
                   if(response.Contains("detail"))
                        await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_PwdResetFail);
                    else
                        await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_PwdResetSuccess);
            });
        }
        #endregion

        #region Property

        public string PruductType
        {
            get => _pruductType;
            set
            {
                // The ordinal comparison skips the change notification when the value is
                // unchanged; the other string properties follow the same pattern.
                if (string.Equals(_pruductType, value, StringComparison.Ordinal))
                    return;
                _pruductType = value;
                RaisePropertyChanged(() => PruductType);
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                    return;
                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        /// <summary>
        /// True if current device has password
        /// </summary>
        public bool HasOriginalPassword
        {
            get => _hasOriginalPassword;
            set
            {
                if (_hasOriginalPassword == value) return;
                _hasOriginalPassword = value;
                RaisePropertyChanged(() => HasOriginalPassword);
            }
        }

        /// <summary>
        /// Original password
        /// </summary>
        public string OriginalPassword
        {
            get => _originalPassword;
            set
            {
                if (string.Equals(_originalPassword, value, StringComparison.Ordinal))
                    return;
                _originalPassword = value;
                RaisePropertyChanged(() => OriginalPassword);
            }
        }

        /// <summary>
        /// New password
        /// </summary>
        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                    return;
                _newPassword = value;
                RaisePropertyChanged(() => NewPassword);
            }
        }

        /// <summary>
        /// Confirm new password
        /// </summary>
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (string.Equals(_confirmPassword, value, StringComparison.Ordinal))
                    return;
                _confirmPassword = value;
                RaisePropertyChanged(() => ConfirmPassword);
            }
        }

        public string User
        {
            get => _user;
            set
            {
                if (string.Equals(_user, value, StringComparison.Ordinal))
                    return;
                _user = value;
                RaisePropertyChanged(() => User);
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public string PasswordHint
        {
            get => _passwordHint;
            set
            {
                if (string.Equals(_passwordHint, value, StringComparison.Ordinal))
                    return;
                _passwordHint = value;
                RaisePropertyChanged(() => PasswordHint);
            }
        }

        /// <summary>
        /// Set password command
        /// </summary>
        public MvxAsyncCommand SetPasswordCommand
        {
            get => _setPasswordCommand;
            set
            {
                if (Equals(_setPasswordCommand, value)) return;
                _setPasswordCommand = value;
                RaisePropertyChanged(() => SetPasswordCommand);
            }
        }

        public MvxAsyncCommand ResetPassword
        {
            get => _resetPassword;
            set
            {
                if (Equals(_resetPassword, value)) return;
                _resetPassword = value;
                RaisePropertyChanged(() => ResetPassword);
            }
        }

        #endregion

        /// <summary>
        /// Copies the product name and serial number from the navigation parameter into the bound
        /// properties, then starts loading the account details without awaiting them.
        /// </summary>
        public override void Prepare(DevicePageParameter parameter)
        {
            base.Prepare(parameter);
            PruductType = parameter.ProductName;
            SerialNumber = parameter.SerialNum;
            loadAccountAsync();
        }

        public async Task loadAccountAsync()
        {
            // This is the same account lookup as in the reset command; only an account with an
            // "email" key fills Email and User.
            var user = (await SecureStorageAccountStore.FindAccountsForServiceAsync(UserXFViewModel.PelvorixCloudOAuthServiceid)).FirstOrDefault();
            if (user != null)
                if (user.Properties.ContainsKey("email"))
                {
                    Email = user.Properties["email"];
                    User = user.Properties["name"];
                }
        }

        /// <summary>
        /// Because this is async void, exceptions from StartPage are caught here and shown as a
        /// communication-error alert.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            try
            {
                await StartPage();
            }
            catch (Exception)
            {
                await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_TryAgain, Resources.Resources.PasswordViewModel_Alert_CommError);
            }
        }


        /// <summary>
        /// Starting through the devices to obtain an initial data.
        /// </summary>
        public override async Task StartPage()
        {
            // The loading dialog stays open until the read and the hint update finish, and
            // disposal closes it even when the read throws.
            using (_dialogs.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                // Read password
                DevicePassword = await Master.ReadPassword(ProductId);

                // Device has no password
                if (DevicePassword == 0)
                {
                    // A zero value means no password is set. The hint keeps its previous text, and
                    // SetCommandTask then skips the original-password check.
                    HasOriginalPassword = false;
                    return;
                }
                HasOriginalPassword = true;
                try
                {
                    // The hint is the 1-based index of DevicePassword in Passcode, padded to four
                    // digits. A match at index 4 gives "0005"; no match gives -1 + 1 = 0, which is
                    // "0000".
                    this.PasswordHint = (Array.IndexOf(this.Passcode, this.DevicePassword) + 1).ToString("D4");
                }
                catch (Exception)
                {
                }


            }
        }

        /// <summary>
        /// Set password
        /// </summary>
        /// <returns></returns>
        protected async Task SetCommandTask()
        {
            // Verify the input password
            if (string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(ConfirmPassword))
            {
                // Both fields must be non-empty before any other check runs.
                await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_Empty);
                return;
            }

            // Verify new password match
            if (NewPassword != ConfirmPassword)
            {
                // The comparison is exact string equality, so "042" and "42" count as a mismatch
                // even though both parse to 42.
                await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_NotMatch);
                return;
            }

            // Verify original password
            if (DevicePassword != 0)
            {
                uint password;
                // OriginalPassword must parse as a uint and equal the value read in StartPage; for
                // example, input "0042" parses to 42 and matches a device value of 42.
                if (!uint.TryParse(OriginalPassword, out password) || password != DevicePassword)
                {
                    await _dialogs.AlertAsync(Resources.Resources.PasswordVM_Diaglog_IncorrectPwd);
                    return;
                }
            }

            uint newPassword;
            // NewPassword must parse as an unsigned 32-bit number; text such as "12a", or a value
            // above 4294967295, fails here.
            if (!uint.TryParse(NewPassword, out newPassword))
            {
                await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_InvalidPwdInfo, Resources.Resources.PasswordViewModel_Alert_InvalidPwdTitle);
                return;
            }

            // Progress shows 50 before the write and 100 after it, and the dialog closes when it
            // is disposed.
            using (var progress = _dialogs.Progress(Resources.Resources.PasswordViewModel_Dialog_LoadingSettingPwd))
            {
                progress.PercentComplete = 50;

                // Set password to device
                try
                {
                    // If the write fails, the communication-error alert is shown and the method
                    // returns before progress reaches 100.
                    await Master.SetPassword(ProductId, newPassword);
                }
                catch (Exception)
                {
                    await _dialogs.AlertAsync(Resources.Resources.PasswordViewModel_Alert_TryAgain, Resources.Resources.PasswordViewModel_Alert_CommError);
                    return;
                }

                progress.PercentComplete = 100;
            }

        }
    }
}
