using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace torsaTix.Cloud
{
    /// <summary>
    /// Posts a device reading to the SolraRio server (CloudSettings.SolraRioUrl) and builds the Basic sign-in bytes.
    /// </summary>
    public class SolrarioHttpclient
    {
        public static byte[] ConvertStringtoByteArray(string userName, string password)
        {
            return Encoding.UTF8.GetBytes(userName + ":" + password);
        }

        public async Task<string> PostDeviceData(float reading)
        {
            using (var client = new HttpClient())
            using (var content = new StringContent(JsonConvert.SerializeObject(new { reading }), Encoding.UTF8, "application/json"))
            using (var res = await client.PostAsync(CloudSettings.SolraRioUrl + "devicedata", content))
                return await res.Content.ReadAsStringAsync();
        }
    }
}
