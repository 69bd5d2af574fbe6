/*
 * Beacon list item for a corrosion probe. It shows localized texts and turns each raw beacon
 * update into a two-decimal reading. It keeps a capped history of timed readings and publishes the
 * parsed data on the ReactiveUI message bus. Selecting the item leads to the corrosion page view
 * model.
 */
#region Using Directives

using System;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using Resources = torsaTix.Core.Resources;

#endregion

namespace torsaTix.Shared.ViewModels.Level;

/// <summary>
/// 腐蚀探头指示视图模型
/// </summary>
public class CorrosionBeaconItemViewModel : BeaconItemViewModel
{
    public CorrosionBeaconItemViewModel(ProductId id, BeaconData data) : base(id, data)
    {
        Name = Resources.Resources.CorrosionBeaconItemViewModel_Name;
        Info = Resources.Resources.CorrosionBeaconItemViewModel_Info;
        // Reading stays empty until the first UpdateData call.
        Reading = "";
        ProductName = Resources.Resources.CorrosionBeaconItemViewModel_ProductName;
    }

    /// <summary>
    /// 数据更新
    /// </summary>
    /// <param name="update"></param>
    public override void UpdateData(byte[] update)
    {
        base.UpdateData(update);
        // The same raw bytes given to the base are parsed again as corrosion data.
        var beaconData = new CorrosionBeaconData(update);
        // For example, a corrosion value of 3.456 is shown as "3.46".
        Reading = beaconData.Corrosion.ToString("F2");
        // 读数
        if (ProbeReadings.Count >= 10000)
        {
            // History is capped at 10000 points; the oldest point is dropped before a new one is
            // added.
            ProbeReadings.RemoveAt(0);
        }
        ProbeReadings.Add(new ReadingPoint { Time = DateTime.Now, Reading = beaconData.Corrosion });
        // Any subscriber listening for CorrosionBeaconData on the shared message bus receives
        // every parsed update.
        MessageBus.Current.SendMessage(beaconData);

    }

    protected override Type GetViewModelType()
    {
        return typeof(CorrosionPageViewModel);
    }
}
