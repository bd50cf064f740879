// Stand-in for Microsoft.AppCenter (Crashes, Analytics): each report is one line on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Nothing reaches AppCenter's service; Format renders values as a braced key=value suffix,
    /// empty when null.
    /// </summary>
    public static class AppCenter
    {
        internal static string Format(IDictionary<string, string> values) =>
            values == null ? "" : " {" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> parameters = null) =>
            Console.Error.WriteLine("[AppCenter.Crashes] " + exception?.GetType().Name + ": " + exception?.Message + AppCenter.Format(parameters));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine("[AppCenter.Analytics] " + name + AppCenter.Format(properties));
    }
}
