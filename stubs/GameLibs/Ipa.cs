// Stand-in for the game's plug-in loader (IPA) and its sign-in helper (BS_Utils): the attributes
// the game stand-in looks for, a logger that prints, and the player's id.
using System;

namespace IPA
{
    public enum RuntimeOptions
    {
        SingleStartInit
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(RuntimeOptions runtimeOptions)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class InitAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnStartAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnExitAttribute : Attribute
    {
    }
}

namespace IPA.Loader
{
    public class PluginMetadata
    {
        public Version Version;
    }
}

namespace IPA.Logging
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void Debug(string message) => Console.WriteLine($"[DEBUG @ {_name}] {message}");
    }
}

namespace BS_Utils.Gameplay
{
    public static class GetUserInfo
    {
        /// <summary>
        /// The signed-in player; the sign-in service is not rebuilt.
        /// </summary>
        public static string UserID = "76561198000000001";

        public static string GetUserID() => UserID;
    }
}
