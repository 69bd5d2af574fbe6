/*
 * Contract for one asynchronous request that returns a ProbeReading.
 */
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public interface IModbusRtuReading
    {
        Task<ProbeReading> RequestReadingAsyc();
    }
}
