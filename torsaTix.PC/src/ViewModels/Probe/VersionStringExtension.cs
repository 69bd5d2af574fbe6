using torsaTix.Model;

namespace torsaTix.PC.ViewModels.Probe
{
    public static class VersionStringExtension
    {
        /// <summary>True when the version text (e.g. "v4.1") is the required one or newer.</summary>
        public static bool CompareGE(this string version, string required) => VersionNum.CompareGE(version, required);
    }
}
