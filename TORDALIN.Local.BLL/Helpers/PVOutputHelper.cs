using GW.Basic;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TORDALIN.Local.BLL.Helpers
{
    public class PVOutputHelper
    {
        /// <summary>
        /// Root address of the status service; Startup sets it from the PVOutputUrl setting.
        /// </summary>
        public static string UrlRoot { get; set; } = "https://pvoutput.org/";

        public static async Task<Result> AddStatus(PVOutputAddStatusData data)
        {
            // 单位，PV output的要求不是kWh，而是kWh*1000，所以这里一但直接乘以1000。
            var times = 1000;
            try
            {
                if (data.v2 < 0)
                {
                    data.v2 = 0;
                }
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("X-Pvoutput-Apikey", data.APIKey);
                client.DefaultRequestHeaders.Add("X-Pvoutput-SystemId", data.SystemId);
                var param = new List<KeyValuePair<string, string>>();
                param.Add(new KeyValuePair<string, string>("d", data.d));
                param.Add(new KeyValuePair<string, string>("t", data.t));
                if (data.v1 != null)
                {
                    param.Add(new KeyValuePair<string, string>("v1", (data.v1 * times).ToString()));
                }
                if (data.v2 != null)
                {
                    param.Add(new KeyValuePair<string, string>("v2", data.v2.ToString()));
                }
                if (data.v3 != null)
                {
                    param.Add(new KeyValuePair<string, string>("v3", (data.v3 * times).ToString()));
                }
                if (data.v4 != null)
                {
                    param.Add(new KeyValuePair<string, string>("v4", data.v4.ToString()));
                }
                if (data.v6 != null)
                {
                    param.Add(new KeyValuePair<string, string>("v6", data.v6.ToString()));
                }
                if (data.n != null)
                {
                    // 1 if you don’t want to update live output and just want to store the data.
                    param.Add(new KeyValuePair<string, string>("n", data.n.ToString()));
                }

                var res = await client.PostAsync(UrlRoot + "service/r2/addstatus.jsp", new FormUrlEncodedContent(param));
                var json = await res.Content.ReadAsStringAsync();
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    return new Result { Message = json };
                }

                return new Result { Successful = true };
            }
            catch (Exception e)
            {
                return new Result { Message = e.Message };
            }
        }
    }

    public class PVOutputConfig
    {
        /// <summary>
        /// API Key
        /// </summary>
        public string APIKey { get; set; }

        /// <summary>
        /// System ID
        /// </summary>
        public string SystemId { get; set; }
    }

    public class PVOutputAddStatusData : PVOutputConfig
    {
        /// <summary>
        /// Date in yyyyMMdd format. E.g. d=20100830 (30-Aug-2010).
        /// Required
        /// </summary>
        public string d { get; set; }

        /// <summary>
        /// Time in hh:mm format (using 24 hour clock). E.g. t=14:12.
        /// The time needs to be 5 minute aligned otherwise it will be rejected.
        /// e.g. t=14:10 will be accepted but t=14:12 will not
        /// Required
        /// </summary>
        public string t { get; set; }

        /// <summary>
        /// Energy Generation. v1 is in Watt hours. E.g. v1=1234
        /// </summary>
        public decimal? v1 { get; set; }

        /// <summary>
        /// Power Generation. v2 is in Watts. E.g. v2=1234
        /// </summary>
        public decimal? v2 { get; set; }

        /// <summary>
        /// Energy Consumption. v3 is in Watt hours. E.g. v3=1234
        /// </summary>
        public decimal? v3 { get; set; }

        /// <summary>
        /// Power Consumption. v4 is in Watts. E.g. v4=1234
        /// </summary>
        public decimal? v4 { get; set; }

        /// <summary>
        /// Voltage. v6 is in Volts. E.g. v6 = 240.1
        /// </summary>
        public decimal? v6 { get; set; }

        /// <summary>
        /// n=[0|1|2] Some logic about updating day total and live output. Defaults to 0 if not specified.
        /// n=0 will override any previously supplied data.
        /// It will first use any supplied day totalisers (i.e v1 and/or v3) and then source any missing totals from the live data (v2 and/or v4) .
        /// n=1 if you don’t want to update live output and just want to store the data.
        /// n=2 will add any supplied day totalisers (v1 and/or v3) against any existing live data values.
        /// The supplied day totalisers will not be topped up using live data (v2 and/or v4) that may be missing.
        /// v2 and v4 will not be updated with this parameter.
        /// </summary>
        public int? n { get; set; }
    }
}
