/*
 * Runs the SP910 16mm pipe colorimetry test and exposes the colour-method commands and lists for
 * binding. Each ColorTest16mm call reads one set of A/D values from the device into the slot
 * chosen by Color16mmNum, then advances that slot, so seven calls fill all seven positions.
 * Color16mmShowAll prints every slot. Test16mmSaveAsExcel turns the same seven slots into per-LED
 * mean, standard deviation and RSD, and hands them to the spreadsheet export. All three share the
 * Color16mmAD array, which only ColorTest16mm creates; until it has run once, the other two return
 * without output.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Reactive.Linq;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Rn4020;
using torsaTix.Mldp;
using torsaTix.PC.Helpers;
using Microsoft.Win32;
using System.Windows;
using MvvmCross;
using System.Windows.Controls;

namespace torsaTix.PC.ViewModels
{
    partial class SP910FactoryViewModel : ModebusDeviceTabCsvViewModel
    {
        #region commad: color
        /// <summary>
        /// Every property setter in this class returns early on an equal value, so PropertyChanged
        /// is raised only when the value actually changes.
        /// </summary>
        public ReactiveCommand ColorAutoCurrentCommand { get { return colorAutoCurrentCommand; } set { if (Equals(colorAutoCurrentCommand, value)) return; colorAutoCurrentCommand = value; RaisePropertyChanged(nameof(ColorAutoCurrentCommand)); } }
        public ReactiveCommand ColorReadADCommand { get { return colorReadADCommand; } set { if (Equals(colorReadADCommand, value)) return; colorReadADCommand = value; RaisePropertyChanged(nameof(ColorReadADCommand)); } }
        public UInt16 ColorCurMethodID { get { return colorCurMethodID; } set { if (colorCurMethodID == value) return; colorCurMethodID = value; RaisePropertyChanged(nameof(ColorCurMethodID)); } }
        public float ColorCalSampleValue { get { return colorCalSampleValue; } set { if (colorCalSampleValue == value) return; colorCalSampleValue = value; RaisePropertyChanged(nameof(ColorCalSampleValue)); } }
        #endregion

        #region commad: coloration LED num = 2
        public ReactiveList<Sp910ColorMethod_2LED> ColorDoubleMethodList {get{return colorDoubleMethodList;}set {if (Equals(colorDoubleMethodList, value)) return; colorDoubleMethodList = value; RaisePropertyChanged(nameof(ColorDoubleMethodList));}}

        public ReactiveCommand ReadDColorMethodCommad { get { return readDColorMethodCommad; } set { if (Equals(readDColorMethodCommad, value)) return; readDColorMethodCommad = value; RaisePropertyChanged(nameof(ReadDColorMethodCommad)); } }

        public ReactiveCommand WriteDColorMethodCommad { get { return writeDColorMethodCommad; } set { if (Equals(writeDColorMethodCommad, value)) return; writeDColorMethodCommad = value; RaisePropertyChanged(nameof(WriteDColorMethodCommad)); } }
        #endregion
        #region commad: coloration LED num = 3
        public ReactiveList<Sp910ColorMethod_3LED> ColorTMethodList { get { return colorTMethodList; } set { if (Equals(colorTMethodList, value)) return; colorTMethodList = value; RaisePropertyChanged(nameof(ColorTMethodList)); } }

        public ReactiveCommand ReadTColorMethodCommad { get { return readTColorMethodCommad; } set { if (Equals(readTColorMethodCommad, value)) return; readTColorMethodCommad = value; RaisePropertyChanged(nameof(ReadTColorMethodCommad)); } }

        public ReactiveCommand WriteTColorMethodCommad { get { return writeTColorMethodCommad; } set { if (Equals(writeTColorMethodCommad, value)) return; writeTColorMethodCommad = value; RaisePropertyChanged(nameof(WriteTColorMethodCommad)); } }
        #endregion

        #region commad: Test 16mm pipe
        /// <summary>
        /// Returns false, and leaves Color16mmNum unchanged, when the device read fails, so a retry
        /// refills the same slot.
        /// </summary>
        public async Task<bool> ColorTest16mm()
        {
            // The seven slots are allocated once, on the first run. Slots never measured keep
            // their zero-initialised readings, and those zeros show up in later displays and
            // exports.
            if (Color16mmAD == null)
            {
                Color16mmAD = new Color16mmAD[7];
                for (int i = 0; i < 7; i++)
                {
                    Color16mmAD[i] = new Color16mmAD();
                }
            }

            // The loop below reads odd indexes 1 to 21, so the buffer must hold at least 22 words.
            UInt16[] buf =  await _sfcMaster.ColorimetryReadAd();
            if (buf == null)
            {
                this.Message += Environment.NewLine + "Test 16mm pipe failed!";
                return false;
            }
            this.Message += Environment.NewLine + "Test 16mm pipe success!";

            // An out-of-range position, such as 0 or 8, is reset to slot 1 before anything is
            // stored.
            if (Color16mmNum < 1 || Color16mmNum > 7)
            {
                Color16mmNum = 1;
            }
            // Only the odd words of the buffer are kept. Word i*2+1 becomes LED index i, so
            // buf[1], buf[3], up to buf[21] fill indexes 0 to 10.
            for (int i = 0; i < 11; i++)
            {
                Color16mmAD[Color16mmNum-1].LedAD[i] = buf[i*2+1];
            }

            // Only six of the eleven readings are shown. Index n-1 is labelled Led n, so indexes
            // 0, 1, 4, 5, 7 and 8 appear as Led1, Led2, Led5, Led6, Led8 and Led9.
            Message += Environment.NewLine + "Num   Led1    Led2    Led5    Led6    Led8    Led9";
            Message += Environment.NewLine + Color16mmNum + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[0] + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[1] + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[4] + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[5] + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[7] + "\t" + Color16mmAD[Color16mmNum - 1].LedAD[8] + "\t";
            // Advances to the next slot and wraps from 7 back to 1. For example, a run at position
            // 3 fills slot index 2, prints row 3 and leaves the position at 4.
            Color16mmNum++;
            if (Color16mmNum > 7)
            {
                Color16mmNum = 1;
            }

            return true;
        }

        /// <summary>
        /// Prints all seven rows, including slots not yet measured, which read as zeros.
        /// </summary>
        public void Color16mmShowAll()
        {
            if (Color16mmAD == null)
            {
                return;
            }
            Message += Environment.NewLine + "Num   Led1    Led2    Led5    Led6    Led8    Led9";
            for (int i = 0; i < 7; i++)
            {
                Message += Environment.NewLine + (i+1) + "\t" + Color16mmAD[i].LedAD[0] + "\t" + Color16mmAD[i].LedAD[1] + "\t" + Color16mmAD[i].LedAD[4] + "\t" + Color16mmAD[i].LedAD[5] + "\t" + Color16mmAD[i].LedAD[7] + "\t" + Color16mmAD[i].LedAD[8] + "\t";
            }
        }

        /// <summary>
        /// Builds one export record from the seven stored positions, using the same six LED indexes
        /// that the display uses.
        /// </summary>
        public void Test16mmSaveAsExcel()
        {
            CsvSP8xxSP9xx16mmData Csv16mmData = new CsvSP8xxSP9xx16mmData();
            if (Color16mmAD == null)
            {
                return;
            }
            Message += Environment.NewLine + "Start save 16mm data ...";
            Task.Delay(10);
            Csv16mmData.PN = SysProductNumber;
            Csv16mmData.SN = SysSerial;
            Csv16mmData.MAC = _sfcMaster.macAddress;
            Csv16mmData.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The LED currents are taken from the same indexes, 0, 1, 4, 5, 7 and 8, so each
            // current column lines up with its A/D column.
            Csv16mmData.ColorLedCurrent[0] = ColorimetryPara1.LedCurrent[0];
            Csv16mmData.ColorLedCurrent[1] = ColorimetryPara1.LedCurrent[1];
            Csv16mmData.ColorLedCurrent[2] = ColorimetryPara1.LedCurrent[4];
            Csv16mmData.ColorLedCurrent[3] = ColorimetryPara1.LedCurrent[5];
            Csv16mmData.ColorLedCurrent[4] = ColorimetryPara1.LedCurrent[7];
            Csv16mmData.ColorLedCurrent[5] = ColorimetryPara1.LedCurrent[8];

            for (int i = 0; i < 7; i++)
            {
                Csv16mmData.LedAD[i,0] = Color16mmAD[i].LedAD[0];
                Csv16mmData.LedAD[i,1] = Color16mmAD[i].LedAD[1];
                Csv16mmData.LedAD[i,2] = Color16mmAD[i].LedAD[4];
                Csv16mmData.LedAD[i,3] = Color16mmAD[i].LedAD[5];
                Csv16mmData.LedAD[i,4] = Color16mmAD[i].LedAD[7];
                Csv16mmData.LedAD[i,5] = Color16mmAD[i].LedAD[8];
            }
            // For each of the six LEDs, AVER is the mean of the seven positions. STD is the sample
            // standard deviation, dividing by n-1 = 6, and RSD is STD/AVER as a percent. Example:
            // six readings of 100 and one of 107 give a mean of 101. The squared deviations sum to
            // 6 + 36 = 42, and 42/6 = 7, so STD ≈ 2.646 and RSD ≈ 2.62 %.
            for (int i = 0; i < 6;i++ )
            {
                Csv16mmData.AVER[i] = Csv16mmData.LedAD[0, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[1, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[2, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[3, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[4, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[5, i];
                Csv16mmData.AVER[i] += Csv16mmData.LedAD[6, i];
                Csv16mmData.AVER[i] /= 7.0f;
                // When the mean is zero, which happens when every reading in that column is zero,
                // STD and RSD are left unassigned to avoid dividing by zero.
                if (Csv16mmData.AVER[i] != 0)
                {
                    Csv16mmData.STD[i] = Math.Pow(Csv16mmData.LedAD[0, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[1, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[2, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[3, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[4, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[5, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] += Math.Pow(Csv16mmData.LedAD[6, i] - Csv16mmData.AVER[i], 2);
                    Csv16mmData.STD[i] /= 6.0f;
                    Csv16mmData.STD[i] = Math.Sqrt(Csv16mmData.STD[i]);
                    Csv16mmData.RSD[i] = Csv16mmData.STD[i] / Csv16mmData.AVER[i];
                    Csv16mmData.RSD[i] *= 100.0f;
                }
            }
            ExcelSP8xxSP9xx16mmTestDataSave(Csv16mmData);

            Message += Environment.NewLine + "Finished!";
        }

        /// <summary>
        /// Position of the next 16mm reading, from 1 to 7. ColorTest16mm wraps it after each
        /// successful read.
        /// </summary>
        public int Color16mmNum { get { return color16mmNum; } set { if (color16mmNum == value) return; color16mmNum = value; RaisePropertyChanged(nameof(Color16mmNum)); } }

        public ReactiveCommand Color16mmTestCommand { get { return color16mmTestCommand; } set { if (Equals(color16mmTestCommand, value)) return; color16mmTestCommand = value; RaisePropertyChanged(nameof(Color16mmTestCommand)); } }

        public ReactiveCommand Color16mmShowAllCommand { get { return color16mmShowAllCommand; } set { if (Equals(color16mmShowAllCommand, value)) return; color16mmShowAllCommand = value; RaisePropertyChanged(nameof(Color16mmShowAllCommand)); } }

        public ReactiveCommand Color16mmSaveExcelCommand { get { return color16mmSaveExcelCommand; } set { if (Equals(color16mmSaveExcelCommand, value)) return; color16mmSaveExcelCommand = value; RaisePropertyChanged(nameof(Color16mmSaveExcelCommand)); } }
        #endregion


        public Visibility IsSupportUprage { get { return isSupportUprage; } set { if (isSupportUprage == value) return; isSupportUprage = value; RaisePropertyChanged(nameof(IsSupportUprage)); } }
    }

    /// <summary>
    /// Raw A/D readings for one pipe position, one word per LED index from 0 to 10.
    /// </summary>
    public class Color16mmAD
    {
        public UInt16[] LedAD = new UInt16[11];
    }


}
