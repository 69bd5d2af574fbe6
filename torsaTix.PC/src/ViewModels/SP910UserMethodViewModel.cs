/*
 * Loads, edits and uploads the colorimetric methods of an SP910-family instrument over Modbus RTU,
 * and saves or loads them as CSV. GetColorimetryDefaultMethod fills the default list from the base
 * table. On SP91x products other than SP800 it also reads an extension table.
 * GetColorimetryUserMethod fills the user list from a register block chosen by product. The user
 * list is the shared state: ReadCsvFile appends to it, WriteColorimetryUserMethod renumbers and
 * sends up to 32 of its entries and then the count, and WriteCsvFile saves it. Every device call
 * goes through the master cast to SP910ModbusRtuMaster, so that cast must succeed before any load
 * or write.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CsvHelper;
using MvvmCross;
using MvvmCross.Plugin.File;
using ReactiveUI.Legacy;
using torsaTix.Core;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// 显色法用户方法
    /// </summary>
    public class SP910UserMethodViewModel : ModbusDeviceTabViewModel
    {
        #region 变量

        /// <summary>
        /// Backing fields for the properties below. The constructor creates both lists empty, so
        /// the load methods can call Clear and Add without a null check.
        /// </summary>
        ReactiveList<Sp910ColorMethod> colorimetryDefaultMethodList;
        ReactiveList<Sp910ColorMethod> colorimetryUserMethodList;
        Sp910ColorMethod selectedDefaultItem;
        Sp910ColorMethod selectedUserItem;
        int selectedTab;
        #endregion

        /// <summary>
        /// Evaluated on every use rather than cached. The as-cast yields null when the base class
        /// holds some other ModbusRtuMaster type, so every device method here needs an
        /// SP910ModbusRtuMaster.
        /// </summary>
        SP910ModbusRtuMaster _sfcMaster => ModbusRtuMaster as SP910ModbusRtuMaster;

        public SP910UserMethodViewModel(ModbusRtuDevice device, ProductId id) : base("User Method", device, id)
        {
            ColorimetryDefaultMethodList = new ReactiveList<Sp910ColorMethod>();
            ColorimetryUserMethodList = new ReactiveList<Sp910ColorMethod>();
        }

        /// <summary>
        /// 显色法默认方法列表
        /// </summary>
        public ReactiveList<Sp910ColorMethod> ColorimetryDefaultMethodList
        {
            get => colorimetryDefaultMethodList;
            set
            {
                // Skips the change notification when the new value equals the current one; the
                // other setters follow the same rule.
                if (Equals(ColorimetryDefaultMethodList, value)) return;
                colorimetryDefaultMethodList = value;
                RaisePropertyChanged(nameof(ColorimetryDefaultMethodList));
            }
        }

        /// <summary>
        /// 显色法用户方法列表
        /// </summary>
        public ReactiveList<Sp910ColorMethod> ColorimetryUserMethodList
        {
            get => colorimetryUserMethodList;
            set
            {
                if (Equals(ColorimetryUserMethodList, value)) return;
                colorimetryUserMethodList = value;
                RaisePropertyChanged(nameof(ColorimetryUserMethodList));
            }
        }

        /// <summary>
        /// 选中的默认项
        /// </summary>
        public Sp910ColorMethod SelectedDefaultItem
        {
            get => selectedDefaultItem;
            set
            {
                if (Equals(selectedDefaultItem, value)) return;
                selectedDefaultItem = value;
                RaisePropertyChanged(nameof(SelectedDefaultItem));
            }
        }
        /// <summary>
        /// 选中的用户方法
        /// </summary>
        public Sp910ColorMethod SelectedUserItem
        {
            get => selectedUserItem;
            set
            {
                if (Equals(selectedUserItem, value)) return;
                selectedUserItem = value;
                RaisePropertyChanged(nameof(SelectedUserItem));
            }
        }

        /// <summary>
        /// 选中的界面
        /// </summary>
        public int SelectedTab
        {
            get => selectedTab;
            set
            {
                if (selectedTab == value) return;
                selectedTab = value;
                RaisePropertyChanged(nameof(SelectedTab));
            }
        }

        /// <summary>
        /// 获取显色法的默认方法
        /// </summary>
        /// <returns></returns>
        public async Task GetColorimetryDefaultMethod()
        {
            // Clearing first means a failure partway leaves only the entries read so far.
            // Exceptions from the base-table reads are not caught here and reach the caller.
            ColorimetryDefaultMethodList.Clear();
            var sum = await _sfcMaster.ColorimetryGetDefaultMethodNum();
            // Entries are numbered from 1 by table position. A null read is skipped without
            // renumbering, so with sum 3 and entry index 1 missing, the list holds numbers 1 and
            // 3.
            for (ushort i = 0; i < sum; i++)
            {
                var method = await _sfcMaster.ColorimetryGetOneDefaultMethod(i, 0);
                if (method != null)
                {
                    var udMethod = new Sp910ColorMethod(i + 1, method);
                    ColorimetryDefaultMethodList.Add(udMethod);
                }
            }

            //SP-910，SP-910TF 增加用户扩展接口获取方法
            try
            {
                // Any exception in the extension read is swallowed, so the base-table entries
                // already added are kept.
                if (ProductId.IsSp91X() && ProductId != ProductId.SP800)
                {
                    //获取存放的方法数量
                    var sum1 = await _sfcMaster.ReadSingleRegister(50500);
                    ushort start_addr = 50501;  //方法基地址
                    // More than 10 stored methods moves the base address from 50501 to 54001. The
                    // value passed is that address minus 44000, which is 6501 or 10001.
                    if (sum1 > 10)
                    {
                        start_addr = 54001;
                    }
                    for (ushort i = 0; i < sum1; i++)
                    {
                        var method = await _sfcMaster.ColorimetryGetOneDefaultMethod(i, (ushort)(start_addr - 44000));
                        if (method != null)
                        {
                            // Numbering continues after the base table: with sum 5, extension
                            // entry 0 becomes number 6.
                            var udMethod = new Sp910ColorMethod((int)sum + i + 1, method);
                            ColorimetryDefaultMethodList.Add(udMethod);
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 获取显色法的用户方法
        /// </summary>
        /// <returns></returns>
        public async Task GetColorimetryUserMethod()
        {
            // On any exception the error goes to the console and the entries read so far stay in
            // the list.
            ColorimetryUserMethodList.Clear();
            try
            {
                //保存数量寄存器
                var sum = await _sfcMaster.ReadSingleRegister(47000);
                ushort offset;
                // The offset is 3001 for SP910 and 3000 for other products.
                // WriteColorimetryUserMethod uses the same rule, so reads and writes target the
                // same block.
                if (ProductId.IsSp910())
                {
                    offset = 3001;
                }
                else
                {
                    offset = 3000;
                }

                for (ushort i = 0; i < sum; i++)
                {
                    var method = await _sfcMaster.ColorimetryGetOneDefaultMethod(i, offset);
                    // Each read result is added without a null check, numbered i + 1.
                    var udMethod = new Sp910ColorMethod(i + 1, method);
                    ColorimetryUserMethodList.Add(udMethod);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// 批量写入显色法用户定义方法，最多32组
        /// </summary>
        /// <param name="progressViewModel"></param>
        /// <returns></returns>
        public async Task WriteColorimetryUserMethod(IProgressDialog progressViewModel)
        {
            // The count register is later written with the number of methods actually sent, which
            // is at most 32 because of the loop cap.
            var count = ColorimetryUserMethodList.Count;
            ushort offset;
            if (ProductId.IsSp910())
            {
                offset = 3001;
            }
            else
            {
                offset = 3000;
            }
            // Only the first 32 list entries are sent. With 40 entries, entries 32 to 39 stay in
            // the list but are not written.
            for (ushort i = 0; i < 32; i++)
            {
                // Breaking here also means an empty list never reaches the division below, so
                // count 0 cannot divide by zero.
                if (i >= count) break;

                // Spreads 0 to 95 percent over the entries and keeps the last 5 for the count
                // write. With count 4 the steps are 23, 47, 71 and 95. With more than 32 entries
                // progress stops short, for example at 76 for count 40, before it jumps to 100.
                progressViewModel.PercentComplete = ((i + 1) * 95) / count;
                // Rewrites the list entries themselves: Index becomes the position and Id becomes
                // 201 plus the position, so the first entry gets 201 and the 32nd gets 232. Values
                // loaded from a CSV file are overwritten too.
                ColorimetryUserMethodList[i].Index = i;
                ColorimetryUserMethodList[i].Id = (ushort)(201 + i);

                // Exceptions from a method write are not caught here; they abort the upload before
                // the count register is written.
                await _sfcMaster.ColorimetrySetOneDefaultMethod(i, ColorimetryUserMethodList[i].ToMethod(), offset);
            }

            try
            {
                await _sfcMaster.WritSingleRegister(47000, (ushort)Math.Min(count, 32));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Reached with 100 even when the count write failed, since that error is only logged.
            progressViewModel.PercentComplete = 100;
        }

        public void WriteCsvFile(string csvFileName)
        {
            // IMvxFileStore is resolved from the MvvmCross container on each call.
            var fileStore = Mvx.Resolve<IMvxFileStore>();

            // Ensures a folder named torsaTix exists. csvFileName is passed to WriteFile
            // unchanged, so any folder in that path is the caller's concern.
            fileStore.EnsureFolderExists("torsaTix");
            fileStore.WriteFile(csvFileName, stream =>
            {
                using (var readStreamReader = new StreamWriter(stream))
                {
                    // The automatic header is off because WriteRecordsToCsv writes its own header
                    // row. CurrentCulture sets number formatting, and ReadCsvFile parses with
                    // CurrentCulture as well. Disposing the StreamWriter flushes the written text
                    // to the stream.
                    var csv = new CsvWriter(readStreamReader, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.CurrentCulture)
                    {
                        HasHeaderRecord = false
                    });
                    WriteRecordsToCsv(csv);
                }
            });
        }
        /// <summary>
        /// Writes one header row, then one row per user method, in a fixed column order 0 to 22.
        /// ReadCsvFile reads the columns back by position, so any change to the columns must be
        /// made in both methods.
        /// </summary>
        protected void WriteRecordsToCsv(CsvWriter csv)
        {
            csv.WriteField("Index");//0
            csv.WriteField("Id");//1
            csv.WriteField("Name");//2
            csv.WriteField("LedWave");//3
            csv.WriteField("TimeSec1");//4
            csv.WriteField("TimeSec2");//5
            csv.WriteField("TimeSec3");//6
            csv.WriteField("Dp0");//7
            csv.WriteField("Dp1");//8
            csv.WriteField("Dp2");//9
            csv.WriteField("Dp3");//10
            csv.WriteField("Dp4");//11
            csv.WriteField("Max");//12
            csv.WriteField("Form1");//13
            csv.WriteField("Factor1");//14
            csv.WriteField("Form2");//15
            csv.WriteField("Factor2");//16
            csv.WriteField("Form3");//17
            csv.WriteField("Factor3");//18
            csv.WriteField("FormId");//19
            csv.WriteField("UnitId");//20
            csv.WriteField("DecNum");//21
            csv.WriteField("Enable");//22
            csv.NextRecord();
            for (int i = 0; i < ColorimetryUserMethodList.Count; i++)
            {
                var item = ColorimetryUserMethodList[i];
                // Column 0 is the list position, not item.Index, so rows in the file are always
                // numbered from 0.
                csv.WriteField(i);
                csv.WriteField(item.Id);
                csv.WriteField(item.Name);
                csv.WriteField(item.LedWave);
                csv.WriteField(item.TimeSec1);
                csv.WriteField(item.TimeSec2);
                csv.WriteField(item.TimeSec3);
                csv.WriteField(item.Dp0);
                csv.WriteField(item.Dp1);
                csv.WriteField(item.Dp2);
                csv.WriteField(item.Dp3);
                csv.WriteField(item.Dp4);
                csv.WriteField(item.Max);
                csv.WriteField(item.Form1);
                csv.WriteField(item.Factor1);
                csv.WriteField(item.Form2);
                csv.WriteField(item.Factor2);
                csv.WriteField(item.Form3);
                csv.WriteField(item.Factor3);
                csv.WriteField(item.FormId);
                csv.WriteField(item.UnitId);
                csv.WriteField(item.DecNum);
                // The column headed Enable carries sDisable as it stands and is read back into
                // sDisable.
                csv.WriteField(item.sDisable);
                csv.NextRecord();
            }
        }

        /// <summary>
        /// Appends the file's rows to ColorimetryUserMethodList without clearing it, so reading the
        /// same file twice duplicates its entries.
        /// </summary>
        public bool ReadCsvFile(string csvFileName)
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            string csvString = string.Empty;
            if (fileStore.TryReadTextFile(csvFileName, out csvString))
            {
                using (var readStreamReader = new StringReader(csvString))
                {
                    using (var csv = new CsvReader(readStreamReader, CultureInfo.CurrentCulture, false))
                    {
                        try
                        {
                            // The first Read plus ReadHeader consumes the header row, so the loop
                            // starts on data. Fields are still taken by position, not by header
                            // name.
                            csv.Read();
                            csv.ReadHeader();
                            while (csv.Read())
                            {
                                // Each field is converted to its property's type. A value out of
                                // range, such as 300 in a byte column, or a missing column throws
                                // and is caught below.
                                int index = csv.GetField<int>(0);
                                var id = csv.GetField<ushort>(1);
                                var name = csv.GetField<string>(2);
                                var ledWave = csv.GetField<string>(3);
                                var timeSec1 = csv.GetField<ushort>(4);
                                var timeSec2 = csv.GetField<ushort>(5);
                                var timeSec3 = csv.GetField<ushort>(6);
                                var dp0 = csv.GetField<float>(7);
                                var dp1 = csv.GetField<float>(8);
                                var dp2 = csv.GetField<float>(9);
                                var dp3 = csv.GetField<float>(10);
                                var dp4 = csv.GetField<float>(11);
                                var max = csv.GetField<float>(12);
                                var form1 = csv.GetField<string>(13);
                                var factor1 = csv.GetField<float>(14);
                                var form2 = csv.GetField<string>(15);
                                var factor2 = csv.GetField<float>(16);
                                var form3 = csv.GetField<string>(17);
                                var factor3 = csv.GetField<float>(18);
                                var formId = csv.GetField<byte>(19);
                                var unitId = csv.GetField<byte>(20);
                                var decNum = csv.GetField<byte>(21);
                                var sDisable = csv.GetField<string>(22);

                                // Column 0 becomes the constructor argument and Id is taken from
                                // column 1 as stored; WriteColorimetryUserMethod later overwrites
                                // both.
                                var item = new Sp910ColorMethod(index)
                                {
                                    Id = id,
                                    Name = name,
                                    LedWave = ledWave,
                                    TimeSec1 = timeSec1,
                                    TimeSec2 = timeSec2,
                                    TimeSec3 = timeSec3,
                                    Dp0 = dp0,
                                    Dp1 = dp1,
                                    Dp2 = dp2,
                                    Dp3 = dp3,
                                    Dp4 = dp4,
                                    Max = max,
                                    Form1 = form1,
                                    Form2 = form2,
                                    Form3 = form3,
                                    Factor1 = factor1,
                                    Factor2 = factor2,
                                    Factor3 = factor3,
                                    FormId = formId,
                                    UnitId = unitId,
                                    DecNum = decNum,
                                    sDisable = sDisable
                                };
                                ColorimetryUserMethodList.Add(item);
                            }
                        }
                        catch (Exception msg)
                        {
                            Console.WriteLine(msg);
                            // Returns false at the first bad row, but rows added before it remain
                            // in the list.
                            return false;
                        }
                    }
                }
            }
            return true;
        }

    }
}
