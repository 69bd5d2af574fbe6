/*
 * Shape of the ST500 firmware release JSON, read by Json.NET into nested objects: a length,
 * Intel-hex record lines and vector/entry pairs kept as text. StringToUshort turns hex words such
 * as the vector texts into numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace torsaTix.PC.ViewModels.Probe
{
    /// <summary>ST500 firmware release file (JSON): the image as Intel-hex records, its length and the interrupt vectors.</summary>
    public class ST500RawJson
    {
        public ST500ReleaseFile ReleaseFile { get; set; }

        /// <summary>
        /// Property names in the JSON map to these classes by name; a missing member stays null.
        /// </summary>
        public static ST500RawJson FromJson(string json) => JsonConvert.DeserializeObject<ST500RawJson>(json);

        /// <summary>A hex word such as "0xFFFE" or "FFFE".</summary>
        public static ushort StringToUshort(string text)
        {
            // "0xFFFE" loses its prefix and parses to 65534; an empty or over-FFFF value makes
            // ushort.Parse throw.
            text = text.Trim();
            if (text.StartsWith("0x") || text.StartsWith("0X")) text = text.Substring(2);
            return ushort.Parse(text, NumberStyles.HexNumber);
        }
    }

    public class ST500ReleaseFile
    {
        /// <summary>
        /// Length of the image as the release file states it.
        /// </summary>
        public long Length { get; set; }
        public ST500Firmware Firmware { get; set; }
        public ST500Interrupt Interrupt { get; set; }
    }

    public class ST500Firmware
    {
        /// <summary>
        /// Each Raw is one Intel-hex record line, not yet parsed.
        /// </summary>
        public List<HexDatum> HexData { get; set; }
    }

    public class HexDatum
    {
        public string Raw { get; set; }
    }

    public class ST500Interrupt
    {
        public List<VectorAddress> VectorAddress { get; set; }
    }

    public class VectorAddress
    {
        /// <summary>
        /// Both texts are hex words, as StringToUshort takes them.
        /// </summary>
        public string Vector { get; set; }
        public string Entry { get; set; }
    }
}
