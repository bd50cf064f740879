// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Forms.Init: the activity that hosts a
// Xamarin.Forms application. Loading the application makes its MainPage what the screen shows.
using global::Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.SendStart();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        // The activity's thread becomes the UI thread of Xamarin.Forms.
        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            Internals.UiThread.Install();
        }
    }
}
