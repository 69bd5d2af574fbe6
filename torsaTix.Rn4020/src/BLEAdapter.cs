/*
 * Presents one BLE serial adapter API over three concrete adapters and forwards each call to the
 * adapter selected by CurrentModel. CurrentModel starts as Unknow, and every switch sends Unknow
 * through its default branch to the Rn4020 adapter. CheckAdapter probes the port through the MC17
 * adapter and stores the detected model, which is what moves calls to the other adapters. Each
 * call reads CurrentModel when it runs, so changing the model between Open and Close would close a
 * different adapter than the one opened.
 */
using System;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.Rn4020
{
    public class BLEAdapter
    {
        /// <summary>
        /// Returns the port of the selected adapter, and the Rn4020 adapter's port for Unknow or
        /// any unlisted model, so the result depends on CurrentModel at the moment of the read.
        /// </summary>
        public SerialPort SerialPort
        {
            get
            {
                switch (CurrentModel)
                {
                    case ModelType.MC17:
                        return _mc17Adapter.SerialPort;
                    case ModelType.Rn4870:
                        return _rn4870Adapter.SerialPort;
                    case ModelType.Rn4020:
                        return _rn4020Adapter.SerialPort;
                    default:
                        return  _rn4020Adapter.SerialPort;
                }
            }
        }

        public string PortName
        {
            get
            {
                switch (CurrentModel)
                {
                    case ModelType.MC17:
                        return _mc17Adapter.PortName;
                    case ModelType.Rn4870:
                        return _rn4870Adapter.PortName;
                    case ModelType.Rn4020:
                        return _rn4020Adapter.PortName;
                    default:
                        return _rn4020Adapter.PortName;
                }
            }
        }

        /// <summary>
        /// Both the getter and the setter act only on the adapter that CurrentModel selects when
        /// they run.
        /// </summary>
        public Guid Guid
        {
            get
            {
                switch (CurrentModel)
                {
                    case ModelType.MC17:
                        return _mc17Adapter.Guid;
                    case ModelType.Rn4870:
                        return _rn4870Adapter.Guid;
                    case ModelType.Rn4020:
                        return _rn4020Adapter.Guid;
                    default:
                        return _rn4020Adapter.Guid;
                }
            }
            set
            {
                switch (CurrentModel)
                {
                    case ModelType.MC17:
                        _mc17Adapter.Guid = value;
                        break;
                    case ModelType.Rn4870:
                        _rn4870Adapter.Guid = value;
                        break;
                    case ModelType.Rn4020:
                        _rn4020Adapter.Guid = value;
                        break;
                    default:
                        _rn4020Adapter.Guid = value;
                        break;
                }
            }
        }

        /// <summary>
        /// All three adapters are created in the constructor and kept for the life of this object,
        /// so dispatch never meets a null adapter.
        /// </summary>
        private Rn4020Adapter _rn4020Adapter;
        private Rn4870Adapter _rn4870Adapter;
        private MC17Adapter _mc17Adapter;
        /// <summary>
        /// Public and writable. CheckAdapter sets it to MC17, Rn4870 or Rn4020 and never back to
        /// Unknow; if the probe throws, the old value stays.
        /// </summary>
        public ModelType CurrentModel = ModelType.Unknow;

        /// <summary>
        /// These MAC prefixes are passed to every scan, and a device is reported only when its MAC
        /// text starts with one of them.
        /// </summary>
        private string[] MacAddrFilter = { "001E", "0491", "E8EB", "4CE1", "6827", "608A" };

        public BLEAdapter()
        {
            _rn4020Adapter = new Rn4020Adapter();
            _rn4870Adapter = new Rn4870Adapter();
            _mc17Adapter = new MC17Adapter();
        }


        /// <summary>
        /// Closes only the selected adapter, so it must see the same CurrentModel as the Open it
        /// pairs with.
        /// </summary>
        public void Close()
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    _mc17Adapter.Close();
                    break;
                case ModelType.Rn4870:
                    _rn4870Adapter.Close();
                    break;
                case ModelType.Rn4020:
                    _rn4020Adapter.Close();
                    break;
                default:
                    _rn4020Adapter.Close();
                    break;
            }
        }



        /// <summary>
        /// The MC17 and Rn4870 adapters are always opened with flow control off, whatever flow
        /// says. Only the Rn4020 path, which also serves Unknow, passes flow through.
        /// </summary>
        public bool Open(string portName, int baud = 115200, int parity = (int)System.IO.Ports.Parity.None, bool flow = true)
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    return _mc17Adapter.Open(portName, baud, parity, false);
                case ModelType.Rn4870:
                    return _rn4870Adapter.Open(portName, baud, parity, false);
                case ModelType.Rn4020:
                    return _rn4020Adapter.Open(portName, baud, parity, flow);
                default:
                    return _rn4020Adapter.Open(portName, baud, parity, flow);
            }
        }

        /// <summary>
        /// Detection always goes through the MC17 adapter's probe, and only the port name reaches
        /// it. That probe opens and closes the port itself, so Open must be called after detection
        /// to use the port.
        /// </summary>
        public async Task<ModelType> CheckAdapter(string portName, int baud = 115200, int parity = (int)System.IO.Ports.Parity.None, bool flow = true)
        {
            CurrentModel = await _mc17Adapter.CheckAdapter(portName);
            return CurrentModel;
        }

        public async Task<bool> ResetToFactoryAsync()
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    return await _mc17Adapter.ResetToFactoryAsync();
                case ModelType.Rn4870:
                    return await _rn4870Adapter.ResetToFactoryAsync();
                case ModelType.Rn4020:
                    return await _rn4020Adapter.ResetToFactoryAsync();
                default:
                    return await _rn4020Adapter.ResetToFactoryAsync();
            }
        }

        public async Task<bool> SetBleModeAsync()
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    return await _mc17Adapter.SetBleModeAsync();
                case ModelType.Rn4870:
                    return await _rn4870Adapter.SetBleModeAsync();
                case ModelType.Rn4020:
                    return await _rn4020Adapter.SetBleModeAsync();
                default:
                    return await _rn4020Adapter.SetBleModeAsync();
            }
        }

        /// <summary>
        /// Returns the selected adapter's result unchanged, which is null when that adapter got no
        /// reply, so callers need a null check.
        /// </summary>
        public async Task<ScanResult[]> ScanAsync()
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    return await _mc17Adapter.ScanAsync(MacAddrFilter);
                case ModelType.Rn4870:
                    return await _rn4870Adapter.ScanAsync(MacAddrFilter);
                case ModelType.Rn4020:
                    return await _rn4020Adapter.ScanAsync(MacAddrFilter);
                default:
                    return await _rn4020Adapter.ScanAsync(MacAddrFilter);
            }
        }

        /// <summary>
        /// Each adapter wraps mac in its own connect command. On success each one writes a short
        /// probe before returning true.
        /// </summary>
        public async Task<bool> ConnectAsync(string mac)
        {
            switch (CurrentModel)
            {
                case ModelType.MC17:
                    return await _mc17Adapter.ConnectAsync(mac);
                case ModelType.Rn4870:
                    return await _rn4870Adapter.ConnectAsync(mac);
                case ModelType.Rn4020:
                    return await _rn4020Adapter.ConnectAsync(mac);
                default:
                    return await _rn4020Adapter.ConnectAsync(mac);
            }
        }
    }
}
