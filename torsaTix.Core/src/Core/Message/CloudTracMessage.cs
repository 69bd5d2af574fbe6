// ReSharper disable once CheckNamespace
namespace torsaTix.Core.Message
{
    /// <summary>
    /// Holds a site count set at construction; Sites can still be changed later.
    /// </summary>
    public class CloudTracMessage
    {
        public CloudTracMessage(int sites)
        {
            Sites = sites;
        }

        public int Sites { get; set; }
    }
}
