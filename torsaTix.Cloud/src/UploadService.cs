using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace torsaTix.Cloud
{
    /// <summary>
    /// Diagnosis data upload to cloud server
    /// </summary>
    public class UploadService
    {
        /// <summary>
        /// Upload diagnosis data to cloud.
        /// </summary>
        /// <param name="fileName">file name of the uploaded data</param>
        /// <param name="data">diagnosis data including 
        ///     device info, device, software version, and etc</param>
        /// <param name="token">cancellation token</param>
        /// <returns>server response, or a message when cancelled</returns>
        public async Task<string> Upload(string fileName, string data, CancellationToken token)
        {
            string post_response = "";

            // Each call creates and disposes its own client, so no connection is reused between
            // uploads.
            using (HttpClient client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                // Add file in UTF8 enconding with binary type
                var fileContent = new ByteArrayContent(Encoding.UTF8.GetBytes(data));
                // The part is sent as raw bytes, so the server does not read a charset from it.
                fileContent.Headers.Add("Content-Type", "application/octet-stream");
                content.Add(fileContent, "fileToUpload", fileName);

                // fill in submit field
                content.Add(new StringContent("1"), "submit");

                // Only cancellation is caught, so network and HTTP errors still reach the caller.
                // A timeout of the HttpClient also throws TaskCanceledException and yields the
                // cancel message.
                try
                {
                    // Response post and release the connection
                    using (HttpResponseMessage res = await client.PostAsync(
                        CloudSettings.UploadUrl,
                        content, token))
                    {
                        // An empty response body and cancellation both give a string, so callers
                        // cannot tell them apart by type.
                        if (res.Content != null)
                        {
                            post_response = await res.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            post_response = "";
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    // The cancel message is returned as if it were a server response, so callers
                    // must compare text to detect it.
                    post_response = "Diagnosis data upload is cancelled";
                }

                return post_response;
            }
        }


        /// <summary>
        /// Upload diagnosis data in json format to cloud.
        /// </summary>
        /// <param name="json">diagnosis data in json format</param>
        /// <param name="token">cancellation token</param>
        /// <param name="name">file name of the uploaded data</param>
        /// <param name="url">upload address</param>
        /// <returns>server response, or a message when cancelled</returns>
        public async Task<string> UploadJson(string json, CancellationToken token, string name, 
            string url = null)
        {
            string post_response = "";

            using (HttpClient client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            using (var stream = new MemoryStream())
            {
                // The writer is not disposed, because disposing it would close the stream before
                // the post reads it. It writes UTF-8 without a byte order mark.
                var writer = new StreamWriter(stream);
                writer.Write(json);
                writer.Flush();
                // Rewind after the flush, or StreamContent would start at the end and send an
                // empty file part.
                stream.Position = 0;
                var file_content = new StreamContent(stream);
                content.Add(file_content, "file", name);

                // fill in field uploader = 2 for Json data uploader
                content.Add(new StringContent("2"), "uploader");

                try
                {
                    // Response post and release the connection
                    using (HttpResponseMessage res = await client.PostAsync(url ?? CloudSettings.DiagnosisUrl, content, token))
                    {
                        if (res.Content != null)
                        { 
                        post_response = await res.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            post_response = "";
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    post_response = "Diagnosis data upload is cancelled";
                }

                return post_response;
            }
        }

        /// <summary>
        /// Request a device password reset on the cloud server.
        /// </summary>
        /// <param name="json">request data in json format</param>
        /// <param name="token">cancellation token</param>
        /// <param name="product">file name of the uploaded data</param>
        /// <returns>server response, or a message when cancelled</returns>
        public Task<string> ResetPassword(string json, CancellationToken token, string product)
        {
            string url = CloudSettings.ResetUrl;
            // This reuses the JSON upload, so the request is a multipart file part named by
            // product plus uploader set to 2.
            return UploadJson(json, token, product, url);
        }
    }
}
