// Stand-in for Mono.Android's Android.OS (Bundle, IBinder, Environment: external storage is the device folder HOME),
// Android.Runtime (GeneratedEnum, ResourceIdManager) and Android.Util.Log (lines to stderr).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal void PutString(string key, string value) => values[key] = value;

        internal string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public interface IBinder
    {
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.Environment.GetEnvironmentVariable("HOME") ?? ".");
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}

// Types and namespaces that the app's `using` lines name and nothing else uses.
namespace Android.Views
{
    public static class Menu
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
    }
}

namespace Android.Preferences
{
    internal static class Unused
    {
    }
}

namespace Android.Net
{
    internal static class Unused
    {
    }
}
