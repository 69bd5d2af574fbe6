using System;

namespace torsaTix.Core.ViewModels
{
   /// <summary>
   /// 通讯读数接口
   /// </summary>
   public interface IProductReading
    {
        /// <summary>
        /// 开启读数任务
        /// </summary>
        void StartReadingTask();

        /// <summary>
        /// To cancel connection token
        /// </summary>
        void StopReadingAsync();

        /// <summary>
        /// 更新UI action
        /// </summary>
        void UpdateAction(torsaTix.Model.ProbeReading reading, DateTime time = new DateTime());
    }

    /// <summary>
    /// 设备平台
    /// </summary>
    public enum DevicePlatform
    {
        /// <summary>
        /// Values are distinct powers of two, so platforms can be combined as flags, for example
        /// Android | AndroidTablet gives 5.
        /// </summary>
        Android = 1,
        AndroidPhone = 2,
        AndroidTablet = 4,

        iOS = 16,
        iPhone = 32,
        iPad = 64,

      
        /// <summary>
        /// Values 128 and above 256 are not used.
        /// </summary>
        PC = 256,
    }
}
