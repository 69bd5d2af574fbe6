/*
 * Turns probe readings from the global ReactiveUI message bus into display strings for one device
 * tab. It keeps only readings whose product ID and serial number match this tab. UpdateAction sets
 * Reading, and for ST723 also a temperature string. The WhenAnyValue subscription on Reading then
 * calls OnReading, which copies the value into MetricReading and logs it. Bus subscriptions are
 * held in BusSubscriptions and released only when the view is finishing.
 */
using System;
using ReactiveUI;
using torsaTix.Model;
using MvvmCross;
using torsaTix.Modbus;
using torsaTix.Sqlite;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;
using torsaTix.Cloud;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class ProbeTabViewModel : ModbusDeviceTabViewModel
    {
        string _Reading;

        string _ST723TempReading;

        string _MetricReading;

        /// <summary>
        /// Subscriptions to the global message bus, disposed in ViewDestroy so that a closed tab
        /// stops handling readings and can be collected.
        /// </summary>
        protected readonly CompositeDisposable BusSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProbeTabViewModel"/> class.
        /// </summary>
        public ProbeTabViewModel(ModbusRtuMaster master, DevicePageParameter param, bool updateReading = true) : base(master, param)
        {
            // With updateReading false, no bus subscription is made, so Reading changes only when
            // UpdateAction is called or Reading is set directly.
            if (updateReading)
            {
                //接收数据
                BusSubscriptions.Add(MessageBus.Current.Listen<ProbeReading>().Subscribe
                (reading =>
                {
                    // Matching on both ProductId and SerialNum lets several open tabs of the same
                    // product type each handle only their own device's readings.
                    if (reading.ProductId == ProductId && reading.SerialNumber == SerialNum)
                    {
                        // The timestamp is the local clock at the moment the bus message is
                        // handled, not a time carried in the reading.
                        UpdateAction(reading, DateTime.Now);
                    }
                }));
            }

            //下位机数据 
            this.WhenAnyValue(x => x.Reading).Subscribe(r => {
                // WhenAnyValue emits the current value when subscribed, so this runs once during
                // construction with the initial null Reading.
                OnReading(r);
            });
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // When viewFinishing is false, the subscriptions are kept, so the tab still receives
            // readings while its view is not being closed for good.
            if (viewFinishing)
            {
                BusSubscriptions.Dispose();
            }
            base.ViewDestroy(viewFinishing);
        }

        public string Reading
        {
            get { return _Reading; }
            set
            {
                // Setting an identical string raises no change notification, so OnReading is not
                // re-run and nothing is logged for repeated equal readings.
                if (!string.Equals(_Reading, value, StringComparison.Ordinal))
                {
                    _Reading = value;

                    this.RaisePropertyChanged(nameof(Reading));
                }
            }
        }

        /// <summary>
        /// 723电导温度
        /// </summary>
        public string ST723TempReading
        {
            get { return _ST723TempReading; }
            set
            {
                if (!string.Equals(_ST723TempReading, value, StringComparison.Ordinal))
                {
                    _ST723TempReading = value;

                    this.RaisePropertyChanged(nameof(ST723TempReading));
                    
                }
            }
        }


        /// <summary>
        /// 英制和公制读数
        /// </summary>
        public string MetricReading
        {
            get { return _MetricReading; }
            set
            {
                if (!string.Equals(_MetricReading, value, StringComparison.Ordinal))
                {
                    _MetricReading = value;

                    this.RaisePropertyChanged(nameof(MetricReading));
                }
            }
        }



        /// <summary>
        /// 处理读数
        /// </summary>
        public virtual void OnReading(string reading)
        {
            // This implementation passes the string through unchanged; overrides can convert it
            // before display.
            MetricReading = reading;

            LogUtil.Info(string.Format(Resources.Resources.ProbeTabViewModel_Debug_MetricReading, MetricReading));
        }

        /// <summary>
        /// 下位机接收
        /// </summary>
        public virtual void UpdateAction(ProbeReading reading, DateTime time)
        {
            if (ProductId == ProductType.ST723)
            {
               // Conductivity uses the product's own format string, while temperature is fixed at
               // one decimal, so 23.456 becomes "23.5".
               Reading = reading.Data["Cond"].ToString(ProductId.GetFormatString());
               ST723TempReading = reading.Data["Temp"].ToString("F1");
            }
            else
            {
                Reading = reading.GetFormatReading();
            }
        }
    }
}
