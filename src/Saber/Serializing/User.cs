using BS_Utils.Gameplay;
using Newtonsoft.Json;

namespace SaberFactory.Saber.Serializing {
    internal class User {
        public bool ApiSuccess;
        public string SteamID;
        public bool IsPoweruser;

        [JsonConstructor]
        public User(string steamId, string poweruser) {
            SteamID = steamId;
            // Only the exact string "1" grants poweruser status; null or any other value gives
            // false.
            IsPoweruser = poweruser == "1";
        }

        public User() {
        }

        /// <summary>
        ///     Requests the User's steam ID and their boolean poweruser status from the poweruser API.
        /// </summary>
        /// <returns>An instance of User containing relevant data.</returns>
        public static User RequestUserPermissions() {
            string userId = GetUserInfo.GetUserID().ToString();

            if (ApiHelper.FetchApiData("getUserPermissions.php?user=" + userId, out string response)) {
                Plugin.log.Debug(response);

                User remote = JsonConvert.DeserializeObject<User>(response);
                // Not part of the JSON; set after deserializing.
                remote.ApiSuccess = true;
                return remote;
            }

            // Failed request: keep the local ID, deny poweruser status.
            return new User {SteamID = userId, IsPoweruser = false, ApiSuccess = false};
        }
    }
}
