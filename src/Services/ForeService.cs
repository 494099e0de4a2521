/*
 * Foreground service that keeps the app running with a visible notification while location
 * tracking is on. MainActivity starts and stops it. The notification shows the text passed in the
 * "inputExtra" extra, and tapping it reopens MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;

namespace TechLocation.Services;

[Service(ForegroundServiceType = ForegroundService.TypeLocation)]

class ForeService : Service
{
    public override IBinder OnBind(Intent intent)
    {
        // The service is only started, never bound.
        return null;
    }

    public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        var input = intent.GetStringExtra("inputExtra");
        Intent notificationIntent = new Intent(this, typeof(MainActivity));
        PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.Immutable);


        // Posts to the channel named by MainApplication.ChannelId, so that channel must exist
        // before this service runs.
        var notification = new NotificationCompat.Builder(this, MainApplication.ChannelId)
            .SetContentTitle("IXVIRO Technician Location")
            .SetContentText(input)
            .SetSmallIcon(Resource.Drawable.location)
            .SetContentIntent(pendingIntent)
            .Build();


        // Above API 33 the location service type is also passed to StartForeground; older levels
        // use the two-argument call.
        if (global::Android.OS.Build.VERSION.SdkInt > global::Android.OS.BuildVersionCodes.Tiramisu)
        {
            StartForeground(1, notification, ForegroundService.TypeLocation);
        }
        else
        {
            StartForeground(1, notification);
        }


        // NotSticky means that if the system kills the service, it is not recreated until it is
        // started again.
        return StartCommandResult.NotSticky;
    }
}
