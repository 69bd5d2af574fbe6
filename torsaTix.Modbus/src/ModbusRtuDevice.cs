/*
 * Abstract base for a transport-backed device that can host several Modbus RTU masters, keyed by
 * slave address. CreateModbusRtuMaster maps a SystemParam product id to a concrete master class
 * and registers it through the ModbusRtuMaster setter. It then attaches the system parameters and
 * initialises the master only in App mode. Callers look masters up by address, and DisconnectAsyc
 * disconnects and removes one. Every master created here shares the device's StreamResource, which
 * the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
    public abstract class ModbusRtuDevice
    {
        public static int BailoutLen = 5;
        public string ParentId;

        /// <summary>
        /// transport MUST be provided to the Modbus Rtu Device
        /// </summary>
        public IStreamResource StreamResource;

        public bool IsPPP4;

        public abstract String Name { get; }

        public abstract String Address { get; }

        public abstract System.Guid Guid { get; }

        /// <summary>
        /// Overwritten by each CreateModbusRtuMaster call, so it holds the mode of the most recent
        /// creation, not one mode per slave.
        /// </summary>
        public SlaveMode Mode;

        public abstract Task<SlaveStatus> RequestSalveAddressAsync(ModbusRtuMaster master);

        //
        // 只处理一个slaveId的ModbusRtuMaster
        //
        public ModbusRtuMaster ModbusRtuMaster
        {
            // Returns a master only when exactly one is registered. With zero, two or more masters
            // it returns null, so code using this property cannot reach any slave once a second
            // one is added.
            get
            {
                if (ModbusMasters.Count == 0)
                {
                    return null;
                }

                if (ModbusMasters.Count == 1)  //SlaveId=0是sp0Master
                {
                    // Keys are bytes, so Key >= 0 always holds and this returns the single entry.
                    return ModbusMasters.FirstOrDefault(m => m.Key >= 0).Value;
                }

                return null;
            }
            set
            {
                // A non-null value is stored under its own slave address, replacing any master
                // already there and leaving the others. Assigning null clears every master without
                // calling Disconnect on any of them.
                if (value != null)
                {
                    ModbusMasters[value.GetSlaveAddress()] = value;
                }
                else
                {
                    ModbusMasters.Clear();
                }
            }
        }

        public ModbusRtuMaster GetModbusRtuMaster(byte address)
        {
            // An unknown address yields null rather than throwing.
            if (ModbusMasters.ContainsKey(address))
            {
                return ModbusMasters[address];
            }
            return null;
        }

        public int GetModbusRtuMastersCount()
        {
            if (ModbusMasters != null)
            {
                return ModbusMasters.Count;
            }
            return 0;
        }

        public void RemoveModbusRtuMaster(byte master)
        {
            // Dictionary.Remove on an absent key is a no-op, so removing twice is harmless.
            ModbusMasters.Remove(master);
        }

        /// <summary>
        /// At most one master per slave address, because a new master for the same address
        /// overwrites the old one.
        /// </summary>
        protected Dictionary<byte, ModbusRtuMaster> ModbusMasters = new Dictionary<byte, ModbusRtuMaster>();

        public ModbusRtuDevice(IStreamResource stream)
        {
            this.StreamResource = stream;
        }

        public virtual async Task DisconnectAsyc(byte address, bool disconnectDevice = true)
        {
            ModbusRtuMaster master = this.GetModbusRtuMaster(address);

            // The null-conditional call lets an unknown address fall through to a removal that
            // does nothing.
            master?.Disconnect();
            this.RemoveModbusRtuMaster(address);
            await Task.Yield();
        }

        /// <summary>
        /// Tests product-id predicates in order, and the first match wins, so an id accepted by an
        /// earlier test never reaches a later one. The same device may get several masters, one per
        /// slave address.
        /// </summary>
        public ModbusRtuMaster CreateModbusRtuMaster(byte slaveAddress, SystemParam system, SlaveMode mode, string mac)
        {
            ModbusRtuMaster master = null;

            ProductId id = system.ProductId;
            // Set before the id is examined, so it changes even when no master class matches.
            this.Mode = mode;

            if (id.IsST500xx())  //兼容老的门店机ID，包含门店机300
            {
                master = new ST500ModbusBleMaster(id, StreamResource, slaveAddress, mac);

                int ver = 0;
                // SoftVersion must parse as a whole integer, for example "105" gives Version 105.
                // Text such as "1.05" fails, and Version keeps its existing value.
                if (int.TryParse(system.SoftVersion, out ver))
                {
                    ((ST500ModbusBleMaster)master).Version = ver;
                }
            }
            else if (id.IsSt71X())
            {
                master = new ST720ModbusBleMaster(id, StreamResource, slaveAddress, mac);

                int result = 0;
                // Strips "v" and dots, so "v1.2" becomes "12" and HardVer 12. Any text that still
                // fails to parse sets HardVer to 0.
                string version = system.HardVersion.Replace("v", "").Replace(".", "");
                if (int.TryParse(version, out result))
                {
                    master.HardVer = result;
                }
                else
                {
                    master.HardVer = 0;
                }
            }
            else if (id == ProductId.PuReagent_0x10101010 || id == ProductId.MA_485DB)
            {
                master = new MADBModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id == ProductId.PowerPackPro4 || id == ProductId.PowerPackPro4_S || id == ProductId.HipHopPro4)
            {
                master = new PowerPackPro4ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsRt1xx())
            {
                master = new RT1xxModbusBleMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSt77x())
            {
                master = new ST772ModbusBleMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSt588x() || (int)id == 100_000_010)
            {
                master = new ST588ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSt540())
            {
                master = new ST540SSModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSt60xT())
            {
                master = new ST60xTModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSt750())
            {
                master = new ST750ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsST72x())
            {
                master = new ST725ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsST76x())
            {
                master = new ST765ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if ((int)id == 53251 || (int)id == 53250)
            {
                master = new LT635ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsLT736())
            {
                master = new LT736ModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsSp910())
            {
                master = new SP910ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if ((int)id == 52201 || (int)id == 65518) //这个65518没用到，已经退休
            {
                master = new SP910OILModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if ((int)id == 50_610)
            {
                master = new SP800ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IspHORPModel())
            {
                master = new pH_ORP_ModbusBleMaster(StreamResource, slaveAddress, mac);
                master.EnableHeartBeat();
            }
            else if (id.IsSp600() || id.IsSp505())
            {
                master = new SP700ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IsSp210() || id.IsSp200())
            {
                master = new SP700ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IsSp700X())
            {
                master = new SP700ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IsSP710X())
            {
                master = new SP700ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IsHM1700())
            {
                master = new SP700ModbusRtuMaster(StreamResource, slaveAddress, mac);
            }
            else if (id.IsCorrosion())
            {
                master = new CorrosionModbusRtuMaster(id, StreamResource, slaveAddress, mac);
            }
            else if (id.IsLevelSensor())
            {
                // This constructor takes the id after slaveAddress, unlike the other id-taking
                // masters. The clock is set before the heartbeat is enabled.
                master = new LevelModbusBleMaster(StreamResource, slaveAddress, id, mac);
                (master as LevelModbusBleMaster).SetSystemDateTime();
                //液位传感器需要发送心跳包激活
                master?.EnableHeartBeat();
            }
            else
            {
                // Exact-id fallbacks are reached only after every predicate above has failed.
                // Several ids share one class here, and in this switch only the BTAXXX and BTA100
                // masters get a heartbeat.
                switch (id)
                {
                    case ProductId.SP503:
                        master = new BTAX00ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.SP200:
                    case ProductId.SP500:
                        master = new BTAXXXModbusRtuMaster(StreamResource, slaveAddress, mac);
                        master.EnableHeartBeat();
                        break;

                    case ProductId.BTA100: //BTA100
                        master = new BTA100ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        master.EnableHeartBeat();
                        break;

                    case ProductId.SP400: //SP4xx
                    case ProductId.SP470:
                        master = new SP400ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.EM400:
                    case ProductId.EM440:
                        master = new EM400ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.SP350N:
                    case ProductId.SP355N:
                    case ProductId.SP350B:
                    case ProductId.SP350E:
                    case ProductId.SP350F:
                    case ProductId.SP350S:
                    case ProductId.SP355F:
                        master = new SP350ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.SP360:
                        master = new SP360ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.SP380:
                    case ProductId.SP380SD:
                    case ProductId.SP380B:
                    case ProductId.SP382SD:
                    case ProductId.SP382: //SP380的变种
                        master = new SP380ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    case ProductId.SP395:
                    case ProductId.SP396:
                    case ProductId.SP395XP: //SP395的变种
                        master = new SP395ModbusRtuMaster(StreamResource, slaveAddress, mac);
                        break;

                    default:
                        break;
                }
            }
            // Goes through the setter, so an unmatched id (master null) empties the dictionary and
            // drops masters already registered for other slave addresses.
            ModbusRtuMaster = master;
            if (master != null)
            {
                // The system parameters are attached in every mode. Initialize runs only for
                // SlaveMode.App, so in other modes the caller receives a master on which
                // Initialize has not been called.
                master.system = system;
                if (mode == SlaveMode.App)
                {
                    master.Initialize();
                }
            }

            return master;
        }
    }
}
