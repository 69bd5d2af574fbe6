/*
 * Contract for one asynchronous operation that synchronizes an info database.
 */
using System.Threading.Tasks;

namespace torsaTix.Sqlite
{
    public interface IInfoDb
    {
        Task SyncInfoDbAsync();
    }
}
