/*
 * Asks the web API whether the current user is a power user, keyed by the id from BS_Utils. The
 * answer comes back as a User, and its ApiSuccess field tells a real answer apart from the
 * fallback.
 */
using Newtonsoft.Json;

namespace SaberFactory.Serializable
{
    class User
    {
        public bool ApiSuccess;
        public string SteamID;
        public bool IsPoweruser;

        [JsonConstructor]
        public User(string steamId, string poweruser)
        {
            SteamID = steamId;
            IsPoweruser = poweruser == "1";
        }
        public User()
        {}

        public static User RequestUserPermissions()
        {
            string steamID = BS_Utils.Gameplay.GetUserInfo.GetUserID().ToString();
            bool success = ApiHelper.FetchApiData("getUserPermissions.php?user=" + steamID, out string result);
            if (!success)
                return new User { SteamID = steamID, IsPoweruser = false, ApiSuccess = false };
            // ApiSuccess is set after deserializing, since the JSON constructor does not take it.
            var retVal = JsonConvert.DeserializeObject<User>(result);
            retVal.ApiSuccess = true;
            return retVal;
        }
    }
}
