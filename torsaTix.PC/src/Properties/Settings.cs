using System.Configuration;

namespace torsaTix.PC.Properties
{
    /// <summary>
    /// User settings kept between runs (user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>Culture name chosen in the language menu; empty keeps the system's.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string locale
        {
            get => (string)this["locale"];
            set => this["locale"] = value;
        }
    }
}
