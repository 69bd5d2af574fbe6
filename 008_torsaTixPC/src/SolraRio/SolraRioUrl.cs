using torsaTix.PC.Properties;

namespace torsaTix.SolraRio.Core
{
    /// <summary>
    /// Addresses of the SolraRio product lists, under the server the settings name (SolraRioServer).
    /// </summary>
    public static class SolraRioUrl
    {
        public static string CL => Settings.Default.SolraRioServer + "CL.txt";
    }
}
