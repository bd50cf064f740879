/*
 * Posts local Android notifications on one channel created at Max importance. The constructor
 * fetches the system NotificationManager, registers the channel and publishes itself as Instance,
 * so Instance stays null until something constructs it, and each new construction replaces it.
 * Show builds a notification on that channel and posts it under the next id.
 */
using Android.App;
using Android.Content;

namespace MelnoBex.Droid.Services
{
    public class AndroidNotificationManager
    {
        const string channelId = "com.ixvanor.notificaciones";
        const string channelName = "Notificaciones";
        /// <summary>
        /// Increases after every post, so each notification from one instance gets a distinct id
        /// and none replaces an earlier one. A new instance restarts at 0.
        /// </summary>
        int messageId = 0;
        readonly NotificationManager manager;

        public static AndroidNotificationManager Instance { get; private set; }

        public AndroidNotificationManager()
        {
            manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(new NotificationChannel(channelId, channelName, NotificationImportance.Max));
            Instance = this;
        }

        public void Show(string title, string message)
        {
            var notification = new Notification.Builder(Application.Context, channelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(2131165190)
                .Build();

            manager.Notify(messageId++, notification);
        }
    }
}
