using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SaberFactory.Serializable;

namespace SaberFactory.APIResponses
{
    internal static class SFEndpoint
    {
        public static string SaberFactoryUrl = "https://saberfactory.example/downloads";

        /// <summary>
        /// The release with the highest key, or null when the API can't be reached.
        /// </summary>
        public static SFRelease GetNewestRelease()
        {
            if (!ApiHelper.FetchApiData("getReleases.php", out string result))
                return null;
            return JsonConvert.DeserializeObject<List<SFRelease>>(result).OrderByDescending(r => r.key).FirstOrDefault();
        }
    }
}
