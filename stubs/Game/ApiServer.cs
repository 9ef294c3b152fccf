// Stand-in for the plug-in's web API: a small HTTP server on this machine that answers the
// endpoints the plug-in calls from a JSON data file, read anew for each request.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Game
{
    public static class ApiServer
    {
        public static int Requests;

        /// <summary>
        /// Data: "users" (id to power-user flag), "saberPermissions" and "releases". An unknown user is
        /// not a power user; a missing section answers 404.
        /// </summary>
        public static void Serve(string dataFile, string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("API stand-in at " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                Interlocked.Increment(ref Requests);
                var data = JObject.Parse(File.ReadAllText(dataFile));
                var user = context.Request.QueryString["user"];
                var endpoint = context.Request.Url.Segments.Last();
                var answer = endpoint == "getUserPermissions.php" ? new JObject { ["steamId"] = user, ["poweruser"] = data["users"]?[user] ?? "0" }
                    : endpoint == "getSaberPermissions.php" ? data["saberPermissions"]
                    : endpoint == "getReleases.php" ? data["releases"] : null;
                context.Response.StatusCode = answer == null ? 404 : 200;
                using (var writer = new StreamWriter(context.Response.OutputStream))
                    writer.Write(answer?.ToString());
            }
        }
    }
}
