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
        /// These titles are translated once, when the type is first used. The storage keys below
        /// come from them, so the keys follow the UI culture at that moment.
        /// </summary>
        public static readonly string UserNameTitle = CoreTranslateHelper.GetString("G_UserName");

        public static readonly string UserEmailTitle = CoreTranslateHelper.GetString("G_Email");

        public static readonly string UserPhoneTitle = CoreTranslateHelper.GetString("G_PhoneNumber");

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
            get => AppSettings.GetValueOrDefault(KeyName(UserNameTitle), string.Empty);
            set => AppSettings.AddOrUpdateValue(KeyName(UserNameTitle), value);
        }

        public static string UserEmailSetting
        {
            get => AppSettings.GetValueOrDefault(KeyName(UserEmailTitle), string.Empty);
            set => AppSettings.AddOrUpdateValue(KeyName(UserEmailTitle), value);
        }

        public static string UserPhoneSetting
        {
            get => AppSettings.GetValueOrDefault(KeyName(UserPhoneTitle), string.Empty);
            set => AppSettings.AddOrUpdateValue(KeyName(UserPhoneTitle), value);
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
