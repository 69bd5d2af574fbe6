/*
 * Holds one device found by a scan, together with the port it was seen on. The constructor takes
 * port, MAC, then name, and ToDisplay formats it as name(MAC).
 */
namespace torsaTix.Rn4020
{
    public class ScanResult
    {
        public string PortName { get; set; }
        public string DeviceName { get; set; }
        public string MacAddress { get; set; }

        public ScanResult(string port,string mac, string name)
        {
            PortName = port;
            DeviceName = name;
            MacAddress = mac;
        }

         public string ToDisplay()
         {
             return DeviceName + "(" + MacAddress + ")";
         } 
    }
}
