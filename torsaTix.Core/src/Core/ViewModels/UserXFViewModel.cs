/*
 * User tab: it shows three profile rows stored in app settings, a login/logout label that follows
 * IsLoggedIn, the app version and a manual-connect switch persisted to settings. LogOutAsync asks
 * for confirmation, deletes the stored cloud account, resets login state and profile rows, and
 * broadcasts a null User on the ReactiveUI message bus. UserInfoViewModel holds each row's title
 * and settings key, and reads and writes its value directly in app settings rather than keeping a
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using torsaTix.Cloud;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Core.Helpers;
using Newtonsoft.Json;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class UserXFViewModel : TabViewModel
    {
        /// <summary>
        /// Service id under which the cloud account is looked up and deleted in
        /// SecureStorageAccountStore.
        /// </summary>
        public static string PelvorixCloudOAuthServiceid = "Pelvorix-Cloud";

        public readonly string Footer = Resources.Resources.UserXFViewModel_Footer;
        protected Action AuthCompleteAction;

        public UserXFViewModel()
        {
            Header = Resources.Resources.UserXFViewModel_Header;
            // Each row gets an explicit settings key, so its value is read from and written to
            // that key.
            UserInfoList = new List<UserInfoViewModel>
            {
                new UserInfoViewModel(Settings.UserNameTitle, Settings.UserNameKey),
                new UserInfoViewModel(Settings.UserEmailTitle, Settings.UserEmailKey),
                new UserInfoViewModel(Settings.UserPhoneTitle, Settings.UserPhoneKey),
            };
            // WhenAnyValue emits the current value on subscribe, so LogInOut is set to the login
            // text at once and follows every later IsLoggedIn change.
            this.WhenAnyValue(x => x.IsLoggedIn)
                .Subscribe(loggedIn =>
                {
                    LogInOut = loggedIn ? Resources.Resources.UserXFViewModel_Logout : Resources.Resources.UserXFViewModel_Login;
                });

            AppVersion = "1.5.32.7";
            // The setting is loaded before subscribing, so the first emission only writes the same
            // value back; later toggles are saved to Settings.ManualConnect immediately.
            ManuallyConnect = Settings.ManualConnect;
            this.WhenAnyValue(x => x.ManuallyConnect)
                .Subscribe(check =>
                {
                    Settings.ManualConnect = check;
                });
        }

        List<UserInfoViewModel> _UserInfoList;
        public List<UserInfoViewModel> UserInfoList
        {
            get { return _UserInfoList; }
            protected set
            {
                // List equality is by reference, so assigning a new list with the same rows still
                // raises a notification.
                if (Equals(UserInfoList, value))
                    return;
                _UserInfoList = value;
                RaisePropertyChanged(() => UserInfoList);
            }
        }
        public override async Task StartTab()
        {
            // Reload only raises change notifications, so bound views re-read values that may have
            // changed in settings elsewhere.
            foreach (var item in UserInfoList)
            {
                item.Reload();
            }
        }

        public async Task LogOutAsync()
        {
            var isAnswer = await Mvx.Resolve<IUserDialogs>().ConfirmAsync(new ConfirmConfig()
            {
                Title = Resources.Resources.UserXFViewModel_Dialog_LogoutTitle,
                OkText = Resources.Resources.UserXFViewModel_Logout,
                CancelText = Resources.Resources.G_Cancel,
            });

            // Cancelling leaves the account, login state and profile untouched.
            if (!isAnswer)
                return;

            // Only the first stored account for the service is deleted.
            var account = (await SecureStorageAccountStore.FindAccountsForServiceAsync(PelvorixCloudOAuthServiceid)).FirstOrDefault();
            if (account != null)
            {
                await SecureStorageAccountStore.Delete(account, PelvorixCloudOAuthServiceid);
            }

            // Setting IsLoggedIn to false also switches LogInOut back to the login text through
            // the constructor's subscription.
            IsLoggedIn = false;
            CloudTracSites = 0;
            // Passing null JSON clears every profile row, which writes empty strings into app
            // settings.
            SaveUserAccountProfile(null, null);
            // Subscribers to User messages receive null after logout.
            MessageBus.Current.SendMessage<User>(null);
        }

        /// <summary>
        /// With null userJson, every row's Detail is cleared and false is returned. Otherwise the
        /// JSON is parsed as OauthUser. If email, name or username is null, nothing is stored and
        /// false is returned; if not, those fields and the id as text go into account.Properties
        /// and true is returned. account must be non-null in that case.
        /// </summary>
        bool SaveUserAccountProfile(User account, string userJson)
        {
            if (userJson == null)
            {
                foreach (var info in UserInfoList)
                {
                    info.Detail = string.Empty;
                }
                return false;
            }
            var oauthUser = JsonConvert.DeserializeObject<OauthUser>(userJson);
            if (oauthUser.email == null || oauthUser.name == null || oauthUser.username == null)
                return false;

            account.Properties["email"] = oauthUser.email;
            account.Properties["id"] = oauthUser.id.ToString();
            account.Properties["name"] = oauthUser.name;
            account.Properties["username"] = oauthUser.username;
            return true;
        }

        public async Task<bool> LoadUserOAuthAsync()
        {
            return true;
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set
            {
                if (_isLoggedIn == value)
                    return;
                _isLoggedIn = value;
                RaisePropertyChanged(() => IsLoggedIn);
            }
        }
        private bool _isLoggedIn;

        public string LogInOut
        {
            get { return _logInOut; }
            set
            {
                if (string.Equals(_logInOut, value, StringComparison.Ordinal))
                    return;
                _logInOut = value;
                RaisePropertyChanged(() => LogInOut);
            }
        }
        private string _logInOut;

        /// <summary>
        /// Reset to 0 on logout.
        /// </summary>
        public int CloudTracSites
        {
            get { return _cloudTracSites; }
            set
            {
                if (_cloudTracSites == value)
                    return;
                _cloudTracSites = value;
                RaisePropertyChanged(() => CloudTracSites);
            }
        }
        private int _cloudTracSites;

        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                if (string.Equals(_appVersion, value, StringComparison.Ordinal))
                    return;
                _appVersion = value;
                RaisePropertyChanged(() => AppVersion);
            }
        }
        private string _appVersion;

        public bool ManuallyConnect
        {
            get { return _manuallyConnect; }
            set
            {
                if (_manuallyConnect == value)
                    return;
                _manuallyConnect = value;
                RaisePropertyChanged(() => ManuallyConnect);
            }
        }
        bool _manuallyConnect;
    }

    /// <summary>
    /// One profile row; its value lives in app settings under the key it is given, or else a key
    /// derived from the title.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class UserInfoViewModel : MvxViewModel<UserPageParameter>
    {
        /// <summary>
        /// Title and key stay null until Prepare sets the title.
        /// </summary>
        public UserInfoViewModel() { }
        public UserInfoViewModel(string title, string keyName)
        {
            _title = title;
            _key = keyName;
        }
        /// <summary>
        /// Replaces only the title; when no key was given, the settings key then follows the new
        /// title through _keyName.
        /// </summary>
        public override void Prepare(UserPageParameter parameter)
        {
            _title = parameter.Title;
        }

        string _title;
        string _key;
        public string Title { get { return _title; } }

        /// <summary>
        /// Rows with the same key share one value.
        /// </summary>
        string _keyName { get { return _key ?? Settings.KeyName(_title); } }
        public string Detail
        {
            get
            {
                // A missing key gives string.Empty, and a stored null is also mapped to it, so
                // Detail never returns null.
                var detail = Settings.AppSettings.GetValueOrDefault(_keyName, string.Empty);
                if (detail == null)
                    return string.Empty;
                return detail;
            }
            set
            {
                // The comparison is against the stored value, so writing an unchanged value, such
                // as clearing a row that is already empty, neither writes settings nor notifies.
                if (string.Equals(Detail, value, StringComparison.Ordinal))
                    return;

                Settings.AppSettings.AddOrUpdateValue(_keyName, value);
                RaisePropertyChanged(() => Detail);
                RaisePropertyChanged(() => Detail);
            }
        }

        /// <summary>
        /// Makes bound views re-read Detail from settings without changing it.
        /// </summary>
        public void Reload()
        {
            RaisePropertyChanged(() => Detail);
        }
    }
}
