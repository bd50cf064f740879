// Stand-in for what Android does when the user opens the app: a fresh phone state, then the activity whose
// [Activity] says MainLauncher = true is created and its OnCreate runs on the UI thread.
using System;
using System.Linq;
using System.Reflection;
using global::Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Phone
    {
        public static Activity Start(Assembly appAssembly)
        {
            UiThread.Install();
            Activity.Shutdown();
            Alerts.Pending.Clear();
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
            while (popups.PopupStack.Count > 0)
                popups.RemovePageAsync(popups.PopupStack[popups.PopupStack.Count - 1], false);
            Screen.shown.Clear();
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Xamarin.Essentials.Launcher.Opened.Clear();
            Plugin.StoreInfo.CrossStoreInfo.Opened.Clear();
            Plugin.Media.CrossMedia.NextPhotoPath = null;
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);

            var launcher = appAssembly.GetTypes().First(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = Activity.Launch(launcher);
            UiThread.RunUntilIdle();
            return activity;
        }
    }
}
