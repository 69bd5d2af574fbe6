/*
 * Device page view model for the BTA100 probe. It relies on the base class to build the system
 * sub-view model, then lists it on the page. The base receives a null navigation service.
 */
#region Using Directives

using MvvmCross.ViewModels;
using torsaTix.Core;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared.ViewModels.SP7X9X4X;

#endregion

namespace torsaTix.Shared.ViewModels.Level;

/// <summary>
/// BTA100空蚀探头 视图模型
/// </summary>
public class Bta100PageViewModel : SPxxxDevicePageViewModel
{
    public Bta100PageViewModel() : base(null!)
    {
    }

    protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
    {
        // The base call assigns System, so it must run before System is added to the page items.
        base.CreateSubViewModels(rtuDevice, param);

        this.DevicePageItems.Add(System);

        return true;
    }
}
