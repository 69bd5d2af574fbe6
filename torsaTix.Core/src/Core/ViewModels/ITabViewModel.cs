/*
 * Contract for tabs that start asynchronously, stop, and answer string commands.
 */
using System.Threading.Tasks;

namespace torsaTix.Core.ViewModels
{
    public interface ITabViewModel
    {
        void StopTab();
        Task StartTab();
        string ReceiveDataCommand(string param);
    }
}
