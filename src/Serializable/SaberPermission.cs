/*
 * Applies per-saber editing permissions from a web API to the custom sabers already in SaberPool.
 * Fetch tries the request up to three times. It deserializes the reply into records through the
 * string-taking constructor, then copies the three flags onto the first custom saber whose
 * descriptor name and author both match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SaberFactory.Saber.Parts;

namespace SaberFactory.Serializable
{
    class SaberPermission
    {
        public string Name;
        public string Author;
        public bool HalosAllowed;
        public bool MaterialAllowed;
        public bool TrailEditAllowed;

        public SaberPermission(string name, string author, string halos_allowed, string material_allowed, string trail_edit_allowed)
        {
            Name = name;
            Author = author;
            // Only the exact string "1" grants a permission; null, "0" or anything else gives
            // false.
            HalosAllowed = halos_allowed == "1";
            MaterialAllowed = material_allowed == "1";
            TrailEditAllowed = trail_edit_allowed == "1";
        }
        public static void Fetch() {

            // Each failed attempt, the last included, blocks the calling thread for 100 ms, so a
            // full failure costs about 300 ms plus the three requests.
            for(int i = 0; i < 3; i++)
            {
                if (ApiHelper.FetchApiData("getSaberPermissions.php", out string result))
                {
                    foreach (var permission in JsonConvert.DeserializeObject<List<SaberPermission>>(result))
                    {
                        var part = SaberPool.CustomSabers.FirstOrDefault(s => s.Descriptor.Name == permission.Name && s.Descriptor.Author == permission.Author);
                        if(part != null)
                        {
                            part.HalosAllowed = permission.HalosAllowed;
                            part.MaterialAllowed = permission.MaterialAllowed; 
                            part.TrailEditAllowed = permission.TrailEditAllowed;

                        }
                    }
                    break;
                } else
                {
                    Plugin.log.Debug("Couldn't get saber permissions");
                    Thread.Sleep(100);
                }
            }
        }
    }
}
