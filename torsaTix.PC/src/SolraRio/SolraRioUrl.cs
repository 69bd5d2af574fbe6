using torsaTix.Cloud;

namespace torsaTix.SolraRio.Core
{
    /// <summary>
    /// Addresses of the SolraRio product lists, under the SolraRio server (CloudSettings.SolraRioUrl).
    /// </summary>
    public static class SolraRioUrl
    {
        public static string CL => CloudSettings.SolraRioUrl + "CL.txt";
    }
}
