// Stand-in for Plugin.StoreInfo: installed version = the MelnoBex assembly's version; the store page is at
// MELNOBEX_STORE_URL; opening it is listed for the host's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.StoreInfo
{
    public interface IStoreInfo
    {
        string InstalledVersionNumber { get; }
        Task<AppStoreInfo> GetAppInfo();
        Task OpenAppInStore();
    }

    public class AppStoreInfo
    {
        public string StoreUrl { get; set; }
    }

    public static class CrossStoreInfo
    {
        public static IStoreInfo Current { get; } = new StoreInfoImplementation();

        // Store pages opened, read by the host's screen.
        public static List<string> Opened { get; } = new List<string>();
    }

    class StoreInfoImplementation : IStoreInfo
    {
        static Assembly App => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "MelnoBex") ?? Assembly.GetEntryAssembly();

        // The real plug-in builds the Play Store page of the app's package; here the setting names it.
        static string StoreUrl => Environment.GetEnvironmentVariable("MELNOBEX_STORE_URL") ?? "https://play.google.com/store/apps/details?id=" + App.GetName().Name;

        public string InstalledVersionNumber => App.GetName().Version.ToString();

        public Task<AppStoreInfo> GetAppInfo() => Task.FromResult(new AppStoreInfo { StoreUrl = StoreUrl });

        public Task OpenAppInStore()
        {
            lock (CrossStoreInfo.Opened) CrossStoreInfo.Opened.Add(StoreUrl);
            return Task.CompletedTask;
        }
    }
}
