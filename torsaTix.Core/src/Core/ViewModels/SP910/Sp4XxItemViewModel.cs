/*
 * List item for an SP-4xx-family device, built in one of two ways. The connected-device
 * constructor keeps the Modbus device and resolves its SpXXX master at the system's Modbus
 * address. The boot-mode constructor instead parses a display name, product id and serial number
 * from an SSID and keeps a YModem boot helper. SyncDateTime pushes the clock through the resolved
 * master.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using torsaTix.Core.Helpers;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Modbus;
using torsaTix.Modbus.Boot;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model;
using torsaTix.Model.SubFuncCode;

namespace torsaTix.Core.ViewModels.SP910
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class Sp4XxItemViewModel : DeviceItemViewModel
    {
        /// <summary>
        /// Null when no device is given or when the master at that address is not an
        /// SpXXXModbusRtuMaster.
        /// </summary>
        protected SpXXXModbusRtuMaster SpModbusSfcRtuMaster = null;

        public Sp4XxItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode = true)
            : base(system, modbusRtuDevice, isBootMode)
        {
            RtuDevice = modbusRtuDevice;
            IsBootMode = isBootMode;
            YModemBoot = null;
            // When modbusRtuDevice is null, the null-conditional skips the whole call, including
            // the read of system.ModbusAddress.
            SpModbusSfcRtuMaster = (modbusRtuDevice?.GetModbusRtuMaster(system.ModbusAddress)) as SpXXXModbusRtuMaster;
        }
        /// <summary>
        /// Boot mode
        /// </summary>
        /// <param name="ssid"></param>
        public Sp4XxItemViewModel(string ssid, Sp400YModemBoot yModemBoot) : base(ProductId.SP400)
        {
            // ssid must be non-null. With two dash-separated parts, the first is a product code
            // and the second the serial number. With three, the first two are joined back with a
            // dash to form the name. Any other count sets neither name nor serial.
            var ssidArray = ssid.Split('-');
            if (ssidArray.Count() == 2)
            {
                Name = ssidArray[0];
                // Codes are matched exactly and case-sensitively, so SP380 and SP380P do not
                // collide. "SP380P-12345" gives Name "SP-380P", ProductId SP380P and SerialNumber
                // "12345". An unmatched code keeps the raw code as Name and leaves ProductId
                // unchanged by this chain.
                if (Name == "SP400")
                {
                    Name = "SP-400";
                    ProductId = ProductId.SP400;
                }
                else if (Name == "EM400")
                {
                    Name = "EM-400";
                    ProductId = ProductId.EM400;
                }
                else if (Name == "EM401")
                {
                    Name = "EM-401";
                    ProductId = ProductId.EM401;
                }
                else if (Name == "HW400")
                {
                    Name = "HW-400";
                    ProductId = ProductId.HW400;
                }
                else if (Name == "SP350")
                {
                    Name = "SP-350";
                    ProductId = ProductId.SP350;
                }
                else if (Name == "SP350RO")
                {
                    Name = "SP-350-RO";
                    ProductId = ProductId.SP350RO;
                }
                else if (Name == "SP352")
                {
                    Name = "SP-352";
                    ProductId = ProductId.SP352;
                }
                else if (Name == "SP380")
                {
                    Name = "SP-380";
                    ProductId = ProductId.SP380;
                }
                else if (Name == "SP380P")
                {
                    Name = "SP-380P";
                    ProductId = ProductId.SP380P;
                }
                else if (Name == "SP360")
                {
                    Name = "SP-360";
                    ProductId = ProductId.SP360;
                }
                else if (Name == "SP355")
                {
                    Name = "SP-355";
                    ProductId = ProductId.SP355;
                }
                else if (Name == "SP395")
                {
                    // "SP395" maps to ProductId.SP395_TsaProductId, while the T and N variants map
                    // to their own ids.
                    Name = "SP-395";
                    ProductId = ProductId.SP395_TsaProductId;
                }
                else if (Name == "SP395T")
                {
                    Name = "SP-395T";
                    ProductId = ProductId.SP395T;
                }
                else if (Name == "SP395N")
                {
                    Name = "SP-395N";
                    ProductId = ProductId.SP395N;
                }
                SerialNumber = ssidArray[1];
            }
            if (ssidArray.Count() == 3)
            {
                // The three-part form sets no ProductId; "SP-400-9876" gives Name "SP-400" and
                // SerialNumber "9876".
                Name = ssidArray[0] + "-" + ssidArray[1];
                SerialNumber = ssidArray[2];
            }
            // A boot-mode item always reports boot mode and sets no RtuDevice or SpXXX master.
            IsBootMode = true;
            YModemBoot = yModemBoot;
        }

        /// <summary>
        /// Set only by the boot-mode constructor; it is null for a connected device.
        /// </summary>
        public Sp400YModemBoot YModemBoot
        {
            get { return _YModemBoot; }
            private set
            {
                if (object.Equals(_YModemBoot, value))
                    return;
                _YModemBoot = value;
                RaisePropertyChanged(() => YModemBoot);
            }
        }
        Sp400YModemBoot _YModemBoot;

        public ModbusRtuDevice RtuDevice
        {
            get { return _RtuDevice; }
            private set
            {
                if (object.Equals(_RtuDevice, value))
                    return;
                _RtuDevice = value;
                RaisePropertyChanged(() => RtuDevice);
            }
        }
        ModbusRtuDevice _RtuDevice;

        /// <summary>
        /// Any exception from the call is caught and discarded, so callers see the sync as always
        /// completing.
        /// </summary>
        public override async Task SyncDateTime()
        {
            try
            {
                await SpModbusSfcRtuMaster.SetSystemDateTime();
            }
            catch (Exception)
            {
            }
        }
    }
}
