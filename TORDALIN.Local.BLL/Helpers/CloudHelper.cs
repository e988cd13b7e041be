/*
 * Posts upload data as JSON to the cloud's sensor upload endpoint and turns the reply into a
 * Result. Failures are returned as a Result carrying a message instead of being thrown.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GW.Basic;
using TORDALIN.Local.DTO.Place;
using Newtonsoft.Json;
    
namespace TORDALIN.Local.BLL.Helpers
{
    public class CloudHelper
    {
        /// <summary>
        /// Root address of the meter cloud; Startup sets it from the CloudUrl setting.
        /// </summary>
        public static string CloudUrlRoot { get; set; } = "https://www.meter-cloud.example";
        public static async Task<Result> UploadToCloud(UploadDataDTO data)
        {
            try
            {
                using var client = new HttpClient();
                var dataString = JsonConvert.SerializeObject(data);
                // The JSON body is sent as text/plain. The address is read from CloudUrlRoot on
                // every call, so a changed root applies to the next upload.
                var res = await client.PostAsync(CloudUrlRoot + "/api/v1/sensor/UploadSensor"
                    , new StringContent(dataString, Encoding.UTF8, "text/plain"));
                var json = await res.Content.ReadAsStringAsync();
                // The body is parsed whatever the HTTP status, and an empty body gives the
                // "Invalid data." result.
                if (string.IsNullOrEmpty(json) == false)
                {
                    var result = JsonConvert.DeserializeObject<Result>(json);
                    return result;
                }

                return new Result { Message = "Invalid data." };
            }
            catch (Exception e)
            {
                // Network, timeout and JSON parse errors all end here, with the exception text as
                // the message.
                return new Result { Message = e.Message };
            }
        }
    }
}
