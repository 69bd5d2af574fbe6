using System.Collections.Generic;
using Newtonsoft.Json;

namespace torsaTix.Model
{
    /// <summary>
    /// Calibration settings of a probe product, read from a Firmware/*.json file (the PC program
    /// stores each file under its PN). Read by ProbeModbusMaster, ST500ModbusBleMaster,
    /// ProductConfigExtension and MainView.
    /// </summary>
    public class ProductConfig
    {
        public static Dictionary<ProductId, ProductConfig> ProductConfigs { get; } = new Dictionary<ProductId, ProductConfig>();

        public uint PN { get; set; }
        public string CalMessage { get; set; }
        public string CalType { get; set; }
        public int CalConcentrationReg { get; set; }
        public int CalCommandReg { get; set; }

        public static ProductConfig FromJson(string json) => JsonConvert.DeserializeObject<ProductConfig>(json);
    }
}
