/*
 * Code-behind that fills two matching pairs of combo boxes, low and high, on the grid's first
 * Loaded event. Each pair has a channel list of four entries that starts on the first one, and a
 * PGA list of eight values that starts on the last one.
 */
using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// SP210ColorControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SP210ColorControl : UserControl
    {
        /// <summary>
        /// Stays true after the first load, so a later Loaded event does not add every item a
        /// second time.
        /// </summary>
        private bool _Loaded = false;

        public SP210ColorControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_Loaded)
            {
                LowLedCh.Items.Add("T365");
                LowLedCh.Items.Add("S365");
                LowLedCh.Items.Add("T420");
                LowLedCh.Items.Add("S420");
                LowLedCh.SelectedIndex = 0;

                // The eight PGA values are added in ascending order, from "1" up to "200".
                LowPGA.Items.Add("1");
                LowPGA.Items.Add("2");
                LowPGA.Items.Add("5");
                LowPGA.Items.Add("10");
                LowPGA.Items.Add("20");
                LowPGA.Items.Add("50");
                LowPGA.Items.Add("100");
                LowPGA.Items.Add("200");
                // Index 7 is the eighth and last entry, "200", so the low side starts at the
                // highest value in the list.
                LowPGA.SelectedIndex = 7;

                HighLedCh.Items.Add("T365");
                HighLedCh.Items.Add("S365");
                HighLedCh.Items.Add("T420");
                HighLedCh.Items.Add("S420");
                HighLedCh.SelectedIndex = 0;

                HighPGA.Items.Add("1");
                HighPGA.Items.Add("2");
                HighPGA.Items.Add("5");
                HighPGA.Items.Add("10");
                HighPGA.Items.Add("20");
                HighPGA.Items.Add("50");
                HighPGA.Items.Add("100");
                HighPGA.Items.Add("200");
                // As on the low side, index 7 selects "200".
                HighPGA.SelectedIndex = 7;

                _Loaded = true;
            }
        }
    }
}
