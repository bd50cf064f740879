/*
 * Launcher activity shown with the splash theme; on creation it immediately starts MainActivity,
 * and NoHistory keeps it off the back stack so Back never returns to it.
 */
using Android.App;
using Android.Content;

namespace MelnoBex.Droid.Activities
{
    [Activity(Label = "IXVANOR Movil", Theme = "@style/SplashScreenTheme", MainLauncher = true, NoHistory = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            StartActivity(intent);
        }
    }
}
