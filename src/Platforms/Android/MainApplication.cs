/*
 * Android's Application class for the app. CreateMauiApp hands building the app to MauiProgram,
 * and OnCreate creates the notification channel as the process starts, so foreground notifications
 * posted later find their channel.
 */
using Android.App;
using Android.OS;
using Android.Runtime;

namespace TechLocation;

[Application]
public class MainApplication : MauiApplication
{
    /// <summary>
    /// The channel that ForeService's foreground notification is posted to; created at start.
    /// </summary>
    public static readonly string ChannelId = "TechLocationServiceChannel";

    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    public override void OnCreate()
    {
        base.OnCreate();
        // NotificationChannel exists only from API 26 (Android 8.0), so older versions skip
        // creating it.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            var channel = new NotificationChannel(ChannelId, "Location Service", NotificationImportance.Default);
            var manager = (NotificationManager)GetSystemService(NotificationService);
            manager.CreateNotificationChannel(channel);
        }
    }
}
