using System;
using System.Net;

namespace SaberFactory
{
    internal static class ApiHelper
    {
        /// <summary>
        /// Requests the endpoint under the configured API address. Any failure returns false and
        /// is logged at Debug level.
        /// </summary>
        public static bool FetchApiData(string endpoint, out string result)
        {
            try
            {
                using (var client = new WebClient())
                    result = client.DownloadString(PluginConfig.Instance.ApiUrl + endpoint);
                return true;
            }
            catch (Exception ex)
            {
                Plugin.log.Debug($"Request {endpoint} failed: {ex.Message}");
                result = null;
                return false;
            }
        }
    }
}
