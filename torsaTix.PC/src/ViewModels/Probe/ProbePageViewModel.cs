/*
 * PC-side probe page that decides which firmware-upgrade view model to attach for a device. The
 * choice depends on the product id, the boot flag in the page parameter, and whether the Modbus
 * stream is an RN4020 serial adapter. ST5xx and ST71x devices get ST500System set; RT1xx devices
 * get an upgrade item added to DevicePageItems instead. Creating the other sub view models is left
 * to the base class.
 */
using MvvmCross.Navigation;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using MvvmCross;
using torsaTix.Core;
using torsaTix.Rn4020;
using torsaTix.PC.WpfUserDialog;
using Acr.UserDialogs;
using torsaTix.Modbus;
using Newtonsoft.Json;
using torsaTix.Core.Helpers;
using torsaTix.Model.SubFuncCode;
using torsaTix.Core.ViewModels.SP910;
using ReactiveUI;
using torsaTix.Shared.Messages;
using Modbus.IO;
using torsaTix.Modbus.Boot;
using torsaTix.PC.Properties;

namespace torsaTix.PC.ViewModels.Probe
{
    public class ProbePageViewModel : Core.ViewModels.ProbePageViewModel
    {

        public ProbePageViewModel(IMvxNavigationService service) : base(service)
        {

        }

        protected override void CreateSystem(ModbusRtuDevice master, DevicePageParameter param)
        {
            // This branch tests param.ProductId and returns early, so an ST510 over RN4020 that is
            // not in boot mode gets ST510BootViewModel and skips every later branch.
            if (param.ProductId == ProductId.ST510)
            {
                ModbusRtuSerialAdapter serialAdapter = master.StreamResource as ModbusRtuSerialAdapter;
                if (serialAdapter != null && serialAdapter.IsRn4020 && !param.IsBoot)
                {
                    this.ST500System = new ST510BootViewModel(master, param);
                    return;
                }
            }

            if (this.ProductId.IsST500xx() || this.ProductId.IsSt71X())
            {
                // Nothing is created when the stream is not a ModbusRtuSerialAdapter.
                ModbusRtuSerialAdapter serialAdapter = master.StreamResource as ModbusRtuSerialAdapter;
                //ST525HR/ST525SSHR 设备型号上位机无法判定产品型号，需要在进入系统查询对应的型号
                if (serialAdapter != null && this.ProductId != ProductId.ST525HR && this.ProductId != ProductId.ST525SSHR)
                {
                    // Over RN4020 only ST500xx models get an upgrade view model, so an ST71x
                    // reached that way gets none; over a direct serial link both families get one.
                    if (serialAdapter.IsRn4020)
                    {
                        if (this.ProductId.IsST500xx())
                        {
                            this.ST500System = new ST500BootViewModel(master, param);
                        }
                    }
                    else if (!serialAdapter.IsRn4020)
                    {
                        this.ST500System = new ST500BootViewModel(master, param);
                    }
                }
            }
            // This check is independent of the ones above, and RT1xx upgrades are offered only
            // over a non-RN4020 serial link, added as a page item rather than assigned to
            // ST500System.
            if (this.ProductId.IsRt1xx())
            {
                ModbusRtuSerialAdapter serialAdapter = master.StreamResource as ModbusRtuSerialAdapter;
                if (serialAdapter != null && !serialAdapter.IsRn4020)
                {
                    RT1xxBootViewModel RT1XXSystem = new RT1xxBootViewModel(master, param);
                    this.DevicePageItems.Add(RT1XXSystem);
                }
            }
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            return base.CreateSubViewModels(rtuDevice, param);
        }
    }
}
