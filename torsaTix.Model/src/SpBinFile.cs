/*
 * Splits a firmware file into an optional one-line text header and the image bytes, and checks the
 * header's product id against the target device. FormatError stays 0 on success. It becomes 1 when
 * the header has no space, and 4 when the product families do not match.
 */
using System;
using System.Linq;
using System.Text;

namespace torsaTix.Model
{
    public class SpBinFile
    {
        public int FormatError { get; set; }
        public byte[] Bytes { get; set; }
        public string Info { get; set; }
        public bool IsApp { get; set; }
        public SpBinFile(byte[] binFileData, ProductId deviceId)
        {
            Info = "App";
            IsApp = true;
            int firstReturnFlagIndex = Array.IndexOf(binFileData, (byte)13);
            int firstFeedFlagIndex = firstReturnFlagIndex == -1 ? -1 : Array.IndexOf(binFileData, (byte)10, firstReturnFlagIndex);
            // A header exists only when the first CR (13) is directly followed by LF (10);
            // otherwise the whole file is the image and Info stays App.
            if (firstReturnFlagIndex == -1 || firstFeedFlagIndex == -1 || firstFeedFlagIndex != 1 + firstReturnFlagIndex)
            {
                ///没有发现info
                Bytes = binFileData;
                return;
            }
            int firstSpaceIndex = Array.IndexOf(binFileData, (byte)32);
            // The product id ends at the first space, which must come before the LF; when it does
            // not, Bytes is never assigned.
            if (firstSpaceIndex == -1 || firstSpaceIndex > firstFeedFlagIndex)
            {
                ///无空格声明
                this.FormatError = 1;
                return;
            }

            ///解析 固件相关信息
            int secondReturnFlagIndex = Array.IndexOf(binFileData, (byte)32, firstSpaceIndex + 1);
            // Info is the text between the next space and the CR. If that range is invalid,
            // GetString throws, and the catch keeps Info as App.
            if (secondReturnFlagIndex != -1)
            {
                try
                {
                    this.Info = Encoding.UTF8.GetString(binFileData, secondReturnFlagIndex + 1, firstReturnFlagIndex - secondReturnFlagIndex - 1);
                }
                catch (Exception)
                {
                    //ignored
                }
            }

            // For a header such as "42 A sensor fw\r\n", Info becomes "sensor fw", so IsApp is set
            // to false.
            if (Info.ToUpperInvariant().Contains("SENSOR"))
            {///内含sensor 认为是sensor固件
                IsApp = false;
            }

            var fileProductId = (ProductId)(uint)int.Parse(Encoding.UTF8.GetString(binFileData, 0, firstSpaceIndex));
            if (fileProductId != deviceId)
            {
                if ((fileProductId.IsSp91X() && !deviceId.IsSp91X())
                    || (fileProductId.IsSP700() && !deviceId.IsSP700())
                    || (fileProductId.IsSP700B() && !deviceId.IsSP700B()))
                {
                    ///有解析到固件类型,且不是本SP内下载的类型
                    this.FormatError = 4;
                }
            }

            if (fileProductId == ProductId.SP700CT && deviceId != ProductId.SP700CT)
            {
                FormatError = 4;
            }

            // The image is everything after the LF and is kept even when FormatError is 4.
            Bytes = binFileData.SubArray(firstFeedFlagIndex + 1, binFileData.Length - firstFeedFlagIndex - 1);
        }

    }
}
