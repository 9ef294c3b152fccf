/*
 * Holds one release record under its field names and parses the version string into a
 * SemanticVersioning Version on every GetVersion call.
 */
using SemanticVersioning;

namespace SaberFactory.Serializable
{
    public class SFRelease
    {
        public int key;
        public string version;
        public string download;
        public int beta;

        public Version GetVersion()
        {
            return new Version(version);
        }
    }
}
