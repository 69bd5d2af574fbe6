/*
 * Drives calibration of an LT635 probe, in its TSS or turbidity variant, over a Modbus RTU master,
 * and shows live readings on an OxyPlot chart. Each calibration command pauses device value
 * reading, asks the user through dialogs, runs one master call under a loading indicator, reports
 * the result, then waits four seconds and resumes reading. The mid and high range prompts check
 * typed values against per-product bounds through IsCalibrationValid. CreateChartModel builds the
 * chart and its backing collection; UpdateAction always refreshes the text reading but adds chart
 * points only once ChartModel is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using torsaTix.Model;
using torsaTix.Modbus;
using Xamarin.Forms;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
	public class LT635Calibration : ProbeCalibration
	{
		/// <summary>
		/// The unit comes from the product id; the reading label keeps its turbidity default unless
		/// the product is the TSS variant, which switches it to MLSS.
		/// </summary>
		public LT635Calibration(LT635ModbusRtuMaster ble, DevicePageParameter param) : base(ble, param)
        {
            Unit = ProductId.GetUnit();

            if (ProductId == ProductIdExtension.LT635Tss)
            {
                ReadingName = Resources.Resources.G_MLSS;
            }
		}

		/// <summary>
		/// Hides the base property with the typed master. The cast throws if the base holds another
		/// master type, while a null base value stays null, which every command method checks
		/// before calling the device.
		/// </summary>
		public new LT635ModbusRtuMaster ModbusRtuMaster => (LT635ModbusRtuMaster)base.ModbusRtuMaster;

		string _mainReadingStr;
		public string MainReadingStr
		{
			get => _mainReadingStr;
			set
			{
				// Ordinal comparison means PropertyChanged is raised only when the text really
				// changes.
				if (string.Equals(_mainReadingStr, value, StringComparison.Ordinal))
					return;

				_mainReadingStr = value;

				RaisePropertyChanged(() => MainReadingStr);
			}
        }

		string _readingName = Resources.Resources.G_Turbidity;

		public string ReadingName
        {
			get => _readingName;
			set
            {
				if (string.Equals(_readingName, value, StringComparison.Ordinal))
					return;

				_readingName = value;

				RaisePropertyChanged((() => ReadingName));
			}
        }

		string _unit;

		public string Unit
		{
			get => _unit;
			set
			{
				if (string.Equals(_unit, value, StringComparison.Ordinal))
					return;

				_unit = value;

				RaisePropertyChanged((() => Unit));
			}
		}

		/// <summary>
		/// Each read of these properties builds a new MvxCommand around an async void method, so
		/// callers get no task to await.
		/// </summary>
		public ICommand PureWaterCommand => new MvxCommand(DoPureWaterCalibrationAsync);

		public ICommand MidRangeCommand => new MvxCommand(DoMidRangeCalibrationAsync);

		public ICommand HighRangeCommand => new MvxCommand(DoHighRangeCalibrationAsync);

		public ICommand RestoreFatcoryCommand => new MvxCommand(DoRestoreFactoryParamAsync);

		/// <summary>
		/// Any param other than "Mid" is treated as high range. The message bounds default to the
		/// TSS ranges (2000–10000 and 10000–30000) and are replaced for the turbidity product
		/// (20–120 and 200–1000), matching IsCalibrationValid. The placeholder is a suggested value
		/// inside each range.
		/// </summary>
		protected override PromptConfig GetPromptConfig(string param)
		{
			var message = param == "Mid" ? string.Format(Resources.Resources.LT635Calibration_Prompt_Message, 2000, 10000, ReadingName, ProductId.GetUnit()) :
				string.Format(Resources.Resources.LT635Calibration_Prompt_Message, 10000, 30000, ReadingName, ProductId.GetUnit());
			var title = param == "Mid" ? Resources.Resources.Mid_Range : Resources.Resources.High_Range;
			var placeholder = param == "Mid" ? "8000" : "15000";

			if (ProductId == ProductIdExtension.LT635Turb)
			{
				message = param == "Mid"
					? string.Format(Resources.Resources.LT635Calibration_Prompt_Message, 20, 120, ReadingName, ProductId.GetUnit())
					: string.Format(Resources.Resources.LT635Calibration_Prompt_Message, 200, 1000, ReadingName, ProductId.GetUnit());
				title = param == "Mid" ? Resources.Resources.Mid_Range : Resources.Resources.High_Range;
				placeholder = param == "Mid" ? "80" : "300";
			}

			return new PromptConfig()
			{
				IsCancellable = true,
				OkText = Resources.Resources.HM1500Calibration_Prompt_OkText,
				Placeholder = placeholder,
				InputType = InputType.Number,
				Title = title,
				Message = message,
				OnTextChanged = (arg) =>
				{
					// IsValid is recomputed on every keystroke. Null or non-numeric text is
					// invalid, and numbers go through the same range test used for the product.
					if (arg.Value != null)
					{
						try
						{
							if (float.TryParse(arg.Value, out float v))
							{
								arg.IsValid = IsCalibrationValid(v, param);
							}
							else
							{
								arg.IsValid = false;
							}
						}
						catch (FormatException)
						{
							arg.IsValid = false;
						}
					}
					else
					{
						arg.IsValid = false;
					}
				}
			};
		}

		/// <summary>
		/// Mid range includes its lower bound and excludes its upper; high range excludes both. For
		/// turbidity, mid 20 passes and 120 fails; high 200 fails and 200.5 passes. For TSS, high
		/// 10000 fails. Any other product id rejects every value.
		/// </summary>
		public bool IsCalibrationValid(float value, string param)
		{
			if (ProductId == ProductIdExtension.LT635Tss)
            {
				if (param == "Mid")
				{
					if (value < 10000 && value >= 2000)
                    {
						return true;
                    }
					return false;
				}

				if (value < 30000 && value > 10000)
				{
					return true;
				}
				return false;
			}

			else if (ProductId == ProductIdExtension.LT635Turb)
			{
				if (param == "Mid")
				{
					if (value < 120 && value >= 20)
					{
						return true;
					}
					return false;
				}

				if (value < 1000 && value > 200)
				{
					return true;
				}
				return false;
			}

			return false;
		}

		/// <summary>
		/// Pure water calibration needs no value, only a confirmation. On failure the alert body is
		/// the result's ToText message.
		/// </summary>
		public async void DoPureWaterCalibrationAsync()
		{
			ToggleDeviceValueReading(false);

			var dialogs = Mvx.Resolve<IUserDialogs>();

			if (
				 await dialogs.ConfirmAsync(Resources.Resources.LT635Calibration_Dialog_PureWaterConfirmText, Resources.Resources.Pure_water, Resources.Resources.ST500Calibration_Dialog_ZeroConfirmButtonText))
			{
				LT635CalResult result;

				using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
				{
					// With no master the call is skipped and reported as a writing failure.
					result = ModbusRtuMaster != null ? await ModbusRtuMaster.PureWaterCal() : LT635CalResult.WritingFailure;
				}

				await dialogs.AlertAsync(
					result == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : result.ToText(),
					result == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
			}

			// The four-second wait and resume run on every path, including when the user declines
			// the confirmation.
			await Task.Delay(4000);
			ToggleDeviceValueReading(true);
		}

		/// <summary>
		/// Success here is RestoreSuccess, not Success, so a plain Success result is reported as a
		/// failed restore.
		/// </summary>
		public async void DoRestoreFactoryParamAsync()
		{
			ToggleDeviceValueReading(false);

			var dialogs = Mvx.Resolve<IUserDialogs>();

			var message = Resources.Resources.G_RestoreParamMessage;

			if (
				 await dialogs.ConfirmAsync(message, Resources.Resources.G_Restore_Factory_Param, Resources.Resources.G_OK))
			{
				LT635CalResult result;

				using (dialogs.Loading(Resources.Resources.G_Restore_Factory_Param))
				{
					result = ModbusRtuMaster != null ? await ModbusRtuMaster.RestoreFactoryParameter() : LT635CalResult.WritingFailure;
				}

				await dialogs.AlertAsync(
					result == LT635CalResult.RestoreSuccess ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed,
					result == LT635CalResult.RestoreSuccess ? Resources.Resources.G_Restore_Succeed : Resources.Resources.G_Restore_Failed);
			}

			await Task.Delay(4000);
			ToggleDeviceValueReading(true);
		}

		
		/// <summary>
		/// Flow for high range: prompt, parse, calibrate, alert, then resume reading after a delay.
		/// </summary>
		public async void DoHighRangeCalibrationAsync()
		{
            ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult result = await dialogs.PromptAsync(GetPromptConfig("High"));

			if (result.Ok)
			{
				// The prompt accepts any float in range, but only whole numbers in ushort range
				// get past here. Text such as 200.5 ends the command here, resuming reading at
				// once with no alert and no four-second wait.
				if (!ushort.TryParse(result.Text, out ushort val))
				{
					ToggleDeviceValueReading(true);
					return;
				}

                LT635CalResult ltResult;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
				{
					try
					{
                        // A cancelled device task is logged and reported as a writing failure. On
                        // failure the alert shows the enum name through ToString, unlike the pure
                        // water command's ToText.
                        ltResult = ModbusRtuMaster != null ? await ModbusRtuMaster.HighRangeCal(val) : LT635CalResult.WritingFailure;
					}
					catch (TaskCanceledException ex)
					{
						LogUtil.Info(ex.ToString());
                        ltResult = LT635CalResult.WritingFailure;
					}
				}

				await dialogs.AlertAsync(
                    ltResult == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ltResult.ToString(),
                    ltResult == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
			}

			await Task.Delay(4000);
			ToggleDeviceValueReading(true);
		}

		/// <summary>
		/// Same flow as the high range command, but with the mid range prompt and MidRangeCal.
		/// </summary>
		public async void DoMidRangeCalibrationAsync()
		{
            ToggleDeviceValueReading(false);

            var dialogs = Mvx.Resolve<IUserDialogs>();

            PromptResult result = await dialogs.PromptAsync(GetPromptConfig("Mid"));

			if (result.Ok)
			{
				if (!ushort.TryParse(result.Text, out ushort val))
				{
					ToggleDeviceValueReading(true);
					return;
				}

                LT635CalResult ltResult;

                using (dialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText))
				{
					try
					{
						ltResult = ModbusRtuMaster != null ? await ModbusRtuMaster.MidRangeCal(val) : LT635CalResult.WritingFailure;
					}
					catch (TaskCanceledException ex)
					{
						LogUtil.Info(ex.ToString());
                        ltResult = LT635CalResult.WritingFailure;
                    }
				}

				await dialogs.AlertAsync(
					ltResult == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ltResult.ToString(),
					ltResult == LT635CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
			}

			await Task.Delay(4000);
			ToggleDeviceValueReading(true);
		}

        /// <summary>
        /// Backing list for the series' ItemsSource; CreateChartModel replaces it, so points from
        /// an earlier chart are dropped.
        /// </summary>
        ObservableCollection<ReadingPoint> MainReadings;
        LinearAxis MainReadingAxis;

        LineSeries MainReadingSeries;

        /// <summary>
        /// Builds a bottom time axis shown as minutes and seconds, and a left value axis keyed
        /// "Main" running from zero to the product's upper range. Its major step is one fifth of
        /// that range and its minor step one tenth; an upper range of 1000 gives steps of 200 and
        /// 100.
        /// </summary>
        public override PlotModel CreateChartModel()
        {
            MainReadings = new ObservableCollection<ReadingPoint>();

            var pm = new PlotModel()
            {
                Title = Resources.Resources.G_Reading
            };

            var dtAxis = new DateTimeAxis
            {
                Title = Resources.Resources.ProbeChartViewModel_ChartxAxisTitle,
                Position = AxisPosition.Bottom,
                IntervalType = DateTimeIntervalType.Auto,
                TickStyle = TickStyle.None,
                StringFormat = "mm:ss",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
            };

            pm.Axes.Add(dtAxis);

            MainReadingAxis = new LinearAxis()
            {
                Key = "Main",
                TitleColor = OxyColors.Blue,
                AxislineColor = OxyColors.Blue,
                TicklineColor = OxyColors.Blue,
                MinorTicklineColor = OxyColors.Blue,
                Position = AxisPosition.Left,
                TickStyle = TickStyle.None,
                AxislineStyle = LineStyle.Solid,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Maximum = ProductId.GetUpperRange(),
                MajorStep = ProductId.GetUpperRange() / 5,
                MinorStep = ProductId.GetUpperRange() / 5 / 2,
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                StringFormat = "F2",
            };

            pm.Axes.Add(MainReadingAxis);

            // Mapping turns each ReadingPoint into a DataPoint, with its time converted to the
            // axis's double scale.
            MainReadingSeries = new LineSeries()
            {
                LineStyle = LineStyle.Automatic,
                Mapping = item => { return new DataPoint(DateTimeAxis.ToDouble(((ReadingPoint)item).Time), ((ReadingPoint)item).Reading); },
                ItemsSource = MainReadings,
                YAxisKey = "Main",
                Color = OxyColors.Blue,
                TrackerFormatString = "{1}: {2} " + Environment.NewLine + "{3}: {4:F2}"
            };

            pm.Series.Add(MainReadingSeries);

            // Setting ChartModel is what lets UpdateAction start adding chart points.
            ChartModel = pm;

            return pm;
        }

        /// <summary>
        /// Decimal places shrink as the magnitude grows: 0.5 shows as "0.500", 5.25 as "5.25",
        /// 12.34 as "12.3", and 250.7 as "251". Negative values take three decimals. NaN fails
        /// every comparison and falls through to the last branch.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            if (reading.Reading < 1)
            {
                MainReadingStr = reading.Reading.ToString("F3");
            }

            else if (reading.Reading < 10)
            {
                MainReadingStr = reading.Reading.ToString("F2");
            }

            else if (reading.Reading < 100)
            {
                MainReadingStr = reading.Reading.ToString("F1");
            }

            else
            {
                MainReadingStr = reading.Reading.ToString("F0");
            }

            if (ChartModel is null)
                return;

            // NaN readings update only the text, never the chart.
            if (!float.IsNaN(reading.Reading))
            {
                // A default timestamp is replaced with the current local time so the point can
                // still be plotted.
                if (time == default)
                {
                    time = DateTime.Now;
                }

                // MaxReading is passed by ref so the auto-scaling keeps its running maximum across
                // calls, capped by the product's upper range.
                AutoScaleChart(MainReadingAxis, reading.Reading, ref MaxReading, ProductId.GetUpperRange());

                // The collection is changed under the plot's SyncRoot so rendering never reads it
                // mid-update.
                lock (ChartModel.SyncRoot)
                {
                    // Keeps at most 10000 points by dropping the oldest before adding one.
                    if (MainReadings.Count >= 10000)
                    {
                        MainReadings.RemoveAt(0);
                }
                
                // Timestamps from the year 2000 or earlier are not plotted.
                if (time.Year > 2000)
                {
                    var valueUnit = new ValueUnit()
                    {
                        Value = reading.Reading
                    };

                    var cp = new ReadingPoint();
                    cp.Time = time;
                    cp.ValueUnit = valueUnit;

                    MainReadings.Add(cp);
                }
                }

                // The redraw runs on the main thread; passing true to InvalidatePlot makes OxyPlot
                // reread the data from ItemsSource.
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    ChartModel.InvalidatePlot(true);
                }, true);
            }
        }
	}
}
