// Helpers/Settings.cs
namespace torsaTix.Core.Helpers
{
    using System.Collections.Generic;

    using Plugin.Settings.Abstractions;

    using torsaTix.Model;

    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// These titles are translated once, when the type is first used, and are only shown. The
        /// storage keys are the ones the default-language titles give, so saved values are found
        /// whatever the language.
        /// </summary>
        public static readonly string UserNameTitle = CoreTranslateHelper.GetString("G_UserName");

        public static readonly string UserEmailTitle = CoreTranslateHelper.GetString("G_Email");

        public static readonly string UserPhoneTitle = CoreTranslateHelper.GetString("G_PhoneNumber");

        public const string UserNameKey = "username";

        public const string UserEmailKey = "email";

        public const string UserPhoneKey = "phone_number";

        private static readonly string SettingsDefault = string.Empty;

        private const string SettingsKey = "settings_key";

        public static ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        /// <summary>
        /// This is true only when name, e-mail and phone are all empty.
        /// </summary>
        public static bool IsUserEmpty()
        {
            return string.IsNullOrEmpty(UserNameSetting) && string.IsNullOrEmpty(UserEmailSetting) && string.IsNullOrEmpty(UserPhoneSetting);
        }

        /// <summary>
        /// For example, "User Name" becomes "user_name". ToLower uses the current culture, and a
        /// null name throws.
        /// </summary>
        public static string KeyName(string name)
        {
            return name.ToLower().Replace(' ', '_');
        }

        public static string UserNameSetting
        {
            get => AppSettings.GetValueOrDefault(UserNameKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserNameKey, value);
        }

        public static string UserEmailSetting
        {
            get => AppSettings.GetValueOrDefault(UserEmailKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserEmailKey, value);
        }

        public static string UserPhoneSetting
        {
            get => AppSettings.GetValueOrDefault(UserPhoneKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(UserPhoneKey, value);
        }

        public static bool ManualConnect
        {
            get => AppSettings.GetValueOrDefault(KeyName("ManualConnect"), false);
            set => AppSettings.AddOrUpdateValue(KeyName("ManualConnect"), value);
        }

        public static string GeneralSettings
        {
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }   
    }
}
