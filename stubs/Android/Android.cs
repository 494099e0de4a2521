// Stand-in for Android's own types (Android.*, Java.*, AndroidX.*) that the app calls: the
// device's OS behind them is Device. Only the members the app uses, answering as Android does.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public ForegroundService ForegroundServiceType { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void Create() => OnCreate(null);

        public void StartActivityForResult(Intent intent, int requestCode) =>
            Device.Print($"[activity] {intent} for result, request code {requestCode}");
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }

        public virtual void OnCreate() => Context = this;
    }

    public enum StartCommandResult { NotSticky = 2 }

    [Flags]
    public enum StartCommandFlags { None = 0 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        /// <summary>
        /// The default here is NotSticky, unlike Android's Service, whose default onStartCommand
        /// returns a sticky result so the system restarts the service after killing it.
        /// </summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public void StartForeground(int id, Notification notification) => Device.Notify(this, id, notification);

        /// <summary>
        /// The type argument is ignored here, whereas Android 14 throws when the type is not
        /// declared for the service or its permission is missing.
        /// </summary>
        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) => Device.Notify(this, id, notification);
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId, Title, Text;
        public int Icon;
        internal Type Owner;
        public PendingIntent ContentIntent;

        public override string ToString() => $"{Title}: {Text} (icon {Icon}, opens {ContentIntent?.Intent})";
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public string Id { get; }

        public NotificationChannel(string id, string name, NotificationImportance importance) => Id = id;
    }

    /// <summary>
    /// The device's notification shade: the channels created and the notifications posted.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public readonly HashSet<string> Channels = new();
        public readonly Dictionary<int, Notification> Posted = new();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels.Add(channel.Id);
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private init; }

        /// <summary>
        /// Flags are not checked here, while Android rejects a PendingIntent with neither Immutable
        /// nor Mutable when the app targets Android 12 or later.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new() { Intent = intent };
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly Builder _builder;

        AlertDialog(Builder builder) => _builder = builder;

        /// <summary>
        /// Shows the dialog on the device; the button the user picks runs its handler.
        /// </summary>
        public async void Show()
        {
            var buttons = _builder.Buttons.Select(b => b.Text).ToArray();
            var answer = await Device.ShowDialog(_builder.Title, null, buttons);
            _builder.Buttons.FirstOrDefault(b => b.Text == answer).Handler?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder
        {
            internal string Title;
            internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { Title = title; return this; }

            /// <summary>
            /// Ignored: the dialog only closes through a button here, whereas a cancelable Android
            /// dialog also closes on back or an outside tap without running any handler.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons.Add((text, handler)); return this; }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons.Add((text, handler)); return this; }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons.Add((text, handler)); return this; }

            public AlertDialog Create() => new(this);
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        public Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name);

        public ComponentName StartService(Intent service) => Device.StartService(service);

        public bool StopService(Intent name) => Device.StopService(name);
    }

    public class ComponentName : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs { }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> _extras = new();

        public Type Component { get; }
        string _title;
        Intent _target;

        public Intent(Context packageContext, Type type) => Component = type;

        Intent() { }

        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }

        public string GetStringExtra(string name) => _extras.GetValueOrDefault(name);

        public static Intent CreateChooser(Intent target, string title) => new() { _target = target, _title = title };

        public override string ToString() => _target != null ? $"chooser \"{_title}\" for {_target}" : Component.Name;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    [Flags]
    public enum ForegroundService { TypeLocation = 8 }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>Android 14.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)34;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// The pid is ignored and the whole app ends, whereas Android kills only the process with
        /// that id.
        /// </summary>
        public static void KillProcess(int pid) => Device.Kill();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.Locations
{
    public enum Availability { Available = 2 }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; init; }
        public double Longitude { get; init; }
        public float Bearing { get; init; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>
    /// The device's GPS: each fix goes to every listener registered for updates.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public readonly List<ILocationListener> Listeners = new();

        /// <summary>
        /// Neither limit nor any permission is checked: each Fix reaches every listener, whereas
        /// Android throttles by time and distance and throws SecurityException without location
        /// permission.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (!Listeners.Contains(listener))
                Listeners.Add(listener);
            Device.Print($"[gps] updates requested from {provider}: every {minTimeMs} ms, {minDistanceM} m");
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            Listeners.Remove(listener);
            Device.Print("[gps] updates removed");
        }

        internal void Fix(double latitude, double longitude)
        {
            foreach (var listener in Listeners.ToList())
                listener.OnLocationChanged(new Location { Latitude = latitude, Longitude = longitude });
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _uri;

        Uri(string uri) => _uri = uri;

        public static Uri FromFile(Java.IO.File file) => new(new System.Uri(file.Path).AbsoluteUri);

        public override string ToString() => _uri;
    }
}

namespace Java.Lang
{
    public class Object
    {
        /// <summary>Java arrays are Java objects too.</summary>
        public static implicit operator Object(Object[] array) => new Array { Items = array };
    }

    public class Array : Object
    {
        public Object[] Items;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string Path { get; }

        public File(string path) => Path = path;
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification _notification = new();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }

            public Builder SetContentText(string text) { _notification.Text = text; return this; }

            public Builder SetSmallIcon(int icon) { _notification.Icon = icon; return this; }

            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Notification Build() => _notification;
        }
    }
}
