using Android.App;
using Android.OS;

namespace MelnoBex.Droid
{
    [Activity(Label = "IXVANOR Movil", Theme = "@style/MainTheme")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static MainActivity ActivityCurrent { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before Forms starts, so services that use ActivityCurrent during App startup can
            // already find this activity.
            ActivityCurrent = this;
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
            // With Keep, this request is ignored while a report with the same unique name is still
            // pending.
            AndroidX.Work.WorkManager.GetInstance(this).EnqueueUniqueWork(nameof(Services.ReporteUbicacionWorker), AndroidX.Work.ExistingWorkPolicy.Keep, AndroidX.Work.OneTimeWorkRequest.Builder.From<Services.ReporteUbicacionWorker>().Build());
        }
    }
}
