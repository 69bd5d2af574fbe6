/*
 * Datalog chart for a corrosion probe. It takes the base level chart, retitles and recolours it,
 * and adds a second Y axis and a dotted series for pitting on the right side. UpdateAction sends
 * each reading's pitting value to the pitting series, keeping at most 10000 points. It then hands
 * the reading to the base for the default series. The pitting axis is rescaled through
 * AutoScaleChart, which uses MaxPiting as its running state.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using Resources = torsaTix.Core.Resources;

#endregion

namespace torsaTix.Shared.ViewModels.Level;

/// <summary>
/// 腐蚀探头 datalog页  视图模型
/// </summary>
public class CorrosionDatalogViewModel : LevelDatalogViewModel
{
    protected LinearAxis PittingAxis;
    protected LineSeries PittingSeries;
    protected ObservableCollection<ReadingPoint> PittingReadings = new ObservableCollection<ReadingPoint>();
    /// <summary>
    /// Running maximum passed by reference to AutoScaleChart for the pitting axis.
    /// </summary>
    protected ValueUnit MaxPiting = new ValueUnit();

    public CorrosionDatalogViewModel(ModbusRtuMaster rtuMaster, DevicePageParameter param) : base(rtuMaster, param)
    {
    }

    public override PlotModel CreateChartModel()
    {
        var model = base.CreateChartModel();

        model.Title = Resources.Resources.CorrosionDatalogViewModel_ChartTitle;
        DefaultAxis.Title = Resources.Resources.CorrosionDatalogViewModel_DefaultAxisTitle;
        DefaultAxis.MinorGridlineStyle = LineStyle.None;
        DefaultSeries.Color = OxyColors.Brown;
        // ChartModel is assigned before the pitting axis and series are added, so both end up on
        // the same model that is returned.
        this.ChartModel = model;

        this.CreatePittingChartModel(ChartModel);
        return model;
    }

    protected void CreatePittingChartModel(PlotModel model)
    {
        // The "Pitting" key must match the series' YAxisKey, or the series will not bind to this
        // axis. The fixed 0–120 range is the starting scale until AutoScaleChart adjusts it.
        PittingAxis = new LinearAxis
        {
            Key = "Pitting",
            Title = Resources.Resources.G_Pitting,
            Position = AxisPosition.Right,
            TickStyle = TickStyle.None,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            Maximum = 120,
            MajorStep = 20,
            MinorStep = 10,
            Minimum = 0,
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.None,
            StringFormat = "F2",
        };
        model.Axes.Add(PittingAxis);

        PittingSeries = new LineSeries
        {
            LineStyle = LineStyle.Dot,
            Mapping = item => new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time),
                ((ReadingPoint)item).Reading),
            ItemsSource = PittingReadings,
            YAxisKey = "Pitting",
            Color = OxyColors.Goldenrod,
            TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}",
        };
        model.Series.Add(PittingSeries);
        AutoScaleChart(PittingAxis, 0, ref MaxPiting, 120);
    }

    public override void UpdateAction(ProbeReading reading, DateTime time)
    {
        // Only corrosion readings with a real pitting value add a point; every reading, including
        // NaN or non-corrosion ones, still reaches the base.
        if (reading is CorrosionReading corrosionReading && !float.IsNaN(corrosionReading.Pitting))
        {
            float pitting = corrosionReading.Pitting;
            // The axis is null until CreateChartModel has run, so readings that arrive earlier are
            // stored but do not trigger rescaling.
            if (PittingAxis != null)
            {
                AutoScaleChart(PittingAxis, pitting, ref MaxPiting, 120);
            }
            // Capped at 10000 points; the oldest point is removed first, as in the corrosion
            // beacon history.
            if (PittingReadings.Count >= 10000)
            {
                PittingReadings.RemoveAt(0);
            }
            PittingReadings.Add(new ReadingPoint { Time = time, Reading = corrosionReading.Pitting });
        }
        base.UpdateAction(reading, time);
    }
}
