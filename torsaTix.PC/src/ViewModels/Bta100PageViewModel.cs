/*
 * Plugs BTA100-specific pieces into the shared BTA100 page view model. It uses an
 * SpXXXBootViewModel as the System view model and keeps the base sub view model creation.
 */
using ReactiveUI;

using MvvmCross;

using torsaTix.Core;
using torsaTix.Core.ViewModels.SP910;

using torsaTix.Modbus;


namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// BTA100 device page
    /// </summary>
    public class Bta100PageViewModel : torsaTix.Shared.ViewModels.Level.Bta100PageViewModel
    {

        #region Constructors
        public Bta100PageViewModel()
        {

        }

        #endregion

        protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            this.System = new SpXXXBootViewModel(rtuDevice, param, this.SystemParam,this);
        }

        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            // The base result is discarded, and this override always reports success.
            base.CreateSubViewModels(rtuDevice, param);
            return true;
        }
    }
}
