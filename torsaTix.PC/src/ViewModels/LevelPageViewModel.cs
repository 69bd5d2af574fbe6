/*
 * Builds the PC level page's system section as a SpXXXBootViewModel, keeps the base sub view
 * models, and reports success whatever the base call returned.
 */
using torsaTix.Core;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
	public class LevelPageViewModel : Core.ViewModels.LevelPageViewModel
	{
		public LevelPageViewModel() : base(null)
		{
		}
		protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			System = new SpXXXBootViewModel(rtuDevice, param, SystemParam, this);
		}


		protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			// 親クラスの実装
			base.CreateSubViewModels(rtuDevice, param);
			return true;
		}
	}
}
