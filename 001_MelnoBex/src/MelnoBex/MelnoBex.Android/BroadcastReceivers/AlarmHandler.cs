/*
 * Receives alarm broadcasts carrying a title and a message and shows them as a local notification,
 * using the shared AndroidNotificationManager instance or a new one if none exists.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Preferences;
using MelnoBex.Droid.Services;

namespace MelnoBex.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    public class AlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Intents without extras are ignored, so no notification appears.
            if (intent?.Extras != null)
            {
                string title = intent.GetStringExtra("title");
                string message = intent.GetStringExtra("message");

                // Mostramos la notificacion recibida
                (AndroidNotificationManager.Instance ?? new AndroidNotificationManager()).Show(title, message);
            }
        }
    }
}
