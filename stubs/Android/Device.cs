// Stand-in for the Android device that runs the app: its main thread, the OS services behind
// Android's types (notifications, GPS, running services, the app's process), its screen and its
// user. `dotnet run --project src` boots it as Android starts the app and reads the user's actions
// from the console; the tests call the same methods.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;

namespace Android;

public static class Device
{
    static readonly DeviceDispatcher Dispatcher = new();
    static BlockingCollection<Action> _queue;
    static Thread _mainThread;
    static int _queued, _operations, _startId;
    static Dictionary<Type, Service> _services;

    public static readonly StringWriter Transcript = new();
    public static bool Ended { get; private set; }
    public static Activity Activity { get; private set; }
    public static NotificationManager Notifications { get; private set; }
    public static LocationManager Gps { get; private set; }
    public static Dictionary<Type, PermissionStatus> Permissions { get; private set; }
    public static List<Dialog> Dialogs { get; private set; }
    public static bool OnMainThread => Thread.CurrentThread == _mainThread;

    static void Main()
    {
        Boot();
        Console.WriteLine(Screen());
        string line;
        while (!Ended && (line = Console.ReadLine()) != null && line != "quit")
        {
            if (line.Trim() == "" && Dialogs.Count == 0)
                continue;
            try
            {
                Act(line);
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException)
            {
                Console.WriteLine("! " + ex.Message);
            }
            if (!Ended)
                Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Starts the app in a new process as Android does: its Application, then its launcher activity.
    /// </summary>
    public static void Boot()
    {
        Ended = false;
        Transcript.GetStringBuilder().Clear();
        _queue = new();
        _queued = _operations = 0;
        _services = new();
        Notifications = new();
        Gps = new();
        // Permissions, like the data folder and preferences made below, start empty on every boot,
        // whereas Android keeps granted permissions, files and preferences when the app's process
        // is restarted.
        Permissions = new();
        Dialogs = new();
        WeakReferenceMessenger.Default.Reset();
        _mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _mainThread.Start();
        Run(() =>
        {
            DispatcherProvider.SetCurrent(Dispatcher);
            new Essentials(Directory.CreateTempSubdirectory("techlocation-").FullName);
            var types = typeof(Device).Assembly.GetTypes();
            var application = (App.Application)Activator.CreateInstance(types.Single(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            Activity = (Activity)Activator.CreateInstance(types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            // Android runs onCreate, onStart, then onResume; no OnStart call is made between these
            // two here.
            Activity.Create();
            ((MauiAppCompatActivity)Activity).OnResume();
        });
    }

    static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainContext());
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try
            {
                if (!Ended)
                    action();
            }
            catch (Exception ex)
            {
                Print("[crash] " + ex);
                Kill();
            }
            Interlocked.Decrement(ref _queued);
        }
    }

    public static void Post(Action action)
    {
        if (Ended)
            return;
        Interlocked.Increment(ref _queued);
        _queue.Add(action);
    }

    /// <summary>
    /// Runs the action on the main thread, then waits until the app is idle or waits for the user.
    /// </summary>
    public static void Run(Action action)
    {
        var done = new TaskCompletionSource();
        Post(() =>
        {
            try
            {
                action();
                done.SetResult();
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        while (Task.WaitAny([done.Task], 20) < 0 && !Ended) { }
        if (done.Task.IsFaulted)
            done.Task.GetAwaiter().GetResult();
        Settle();
    }

    public static void Settle()
    {
        for (int quiet = 0, waited = 0; quiet < 5 && waited < 30000 && !Ended; waited += 20)
        {
            quiet = _queued > 0 || (_operations > 0 && Dialogs.Count == 0) ? 0 : quiet + 1;
            Thread.Sleep(20);
        }
    }

    public static void Print(string text)
    {
        lock (Transcript)
        {
            Console.WriteLine(text);
            Transcript.WriteLine(text);
        }
    }

    public static void Kill()
    {
        Print("[process] the app's process ends");
        Ended = true;
    }

    public static Task<string> ShowDialog(string title, string message, params string[] buttons)
    {
        var dialog = new Dialog(title, message, buttons);
        lock (Dialogs)
            Dialogs.Add(dialog);
        Print(dialog.ToString());
        return dialog.Result.Task;
    }

    public static Task<string> Prompt(string title, string message) => ShowDialog(title, message, null);

    /// <summary>
    /// The user's answer to the oldest open dialog: a button's text, or a prompt's text. An empty
    /// answer cancels: the last button, or no text.
    /// </summary>
    public static void Answer(string text)
    {
        var dialog = Dialogs.FirstOrDefault() ?? throw new InvalidOperationException("No dialog is open");
        if (dialog.Buttons != null && text == "")
            text = dialog.Buttons[^1];
        if (dialog.Buttons != null && !dialog.Buttons.Contains(text))
            throw new ArgumentException("Answer one of: " + string.Join(", ", dialog.Buttons));
        lock (Dialogs)
            Dialogs.Remove(dialog);
        Run(() => dialog.Result.SetResult(text == "" ? null : text));
    }

    public static Page Page => Shell.Current.CurrentPage;

    static IEnumerable<VisualElement> Shown() => ((IVisualTreeElement)Page).GetVisualTreeDescendants().OfType<VisualElement>()
        .Where(e => ((Element)e).ParentsAndSelf().OfType<VisualElement>().TakeWhile(p => p != Page.Parent).All(p => p.IsVisible));

    static IEnumerable<Element> ParentsAndSelf(this Element element)
    {
        for (; element != null; element = element.Parent)
            yield return element;
    }

    public static string Screen() => Ended ? "" : string.Join(Environment.NewLine,
        new[] { $"== {Page.Title ?? Page.GetType().Name} ==" }.Concat(Shown().Select(e => e switch
        {
            Label label => "  " + label.Text,
            Button button => $"  [{button.Text}]",
            WebView => "  web: " + Web.Url,
            ActivityIndicator { IsRunning: true } => "  (spinner)",
            _ => null,
        }).OfType<string>()));

    public static void Tap(string text) => Run(() => ((IButton)Shown().OfType<Button>().FirstOrDefault(b => b.Text == text)
        ?? throw new ArgumentException($"No button \"{text}\" on the screen")).Clicked());

    public static Webkit.WebView Web => (Webkit.WebView)Shown().OfType<WebView>().Single().Handler.PlatformView;

    public static void GpsFix(double latitude, double longitude) => Run(() => Gps.Fix(latitude, longitude));

    public static void Pull() => Run(() => Shown().OfType<RefreshView>().Single().IsRefreshing = true);

    public static void Pause() => Run(() =>
    {
        ((MauiAppCompatActivity)Activity).OnPause();
        ((MauiAppCompatActivity)Activity).OnStop();
    });

    /// <summary>
    /// Android calls onStart between onRestart and onResume; this skips it.
    /// </summary>
    public static void Resume() => Run(() =>
    {
        ((MauiAppCompatActivity)Activity).OnRestart();
        ((MauiAppCompatActivity)Activity).OnResume();
    });

    static void Act(string line)
    {
        if (Dialogs.Count > 0)
        {
            Answer(line);
            return;
        }
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "tap": Tap(line[4..].Trim()); break;
            case "gps": GpsFix(double.Parse(words[1]), double.Parse(words[2])); break;
            case "type": Run(() => Web.Type(words[1], words.Length > 2 ? words[2] : "")); break;
            case "go": Run(() => Web.Go(line[3..].Trim())); break;
            case "photo": Run(() => Web.ChooseFile()); break;
            case "camera": Run(() => Web.RequestCamera()); break;
            case "pull": Pull(); break;
            case "pause": Pause(); break;
            case "resume": Resume(); break;
            default: throw new ArgumentException("tap <button>, gps <lat> <lon>, type <input id> <text>, go <path>, photo, camera, pull, pause, resume, quit");
        }
    }

    internal static Java.Lang.Object GetSystemService(string name) => name switch
    {
        Context.NotificationService => Notifications,
        Context.LocationService => Gps,
        _ => null,
    };

    internal static ComponentName StartService(Intent intent)
    {
        if (!_services.TryGetValue(intent.Component, out var service))
        {
            _services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
            Print($"[service] {intent.Component.Name} started");
        }
        // OnStartCommand runs inside the StartService call here, whereas Android returns from
        // startService first and runs onStartCommand later on the main thread; Android's limits on
        // starting services from the background are not checked either.
        service.OnStartCommand(intent, StartCommandFlags.None, ++_startId);
        return new ComponentName();
    }

    internal static bool StopService(Intent intent)
    {
        if (!_services.Remove(intent.Component))
            return false;
        Print($"[service] {intent.Component.Name} stopped");
        foreach (var id in Notifications.Posted.Where(n => n.Value.Owner == intent.Component).Select(n => n.Key).ToList())
        {
            Print($"[notification] removed: {Notifications.Posted[id]}");
            Notifications.Posted.Remove(id);
        }
        return true;
    }

    /// <summary>
    /// Posts a service's foreground notification; like Android, fails when its channel was never created.
    /// </summary>
    internal static void Notify(Service service, int id, Notification notification)
    {
        if (!Notifications.Channels.Contains(notification.ChannelId))
            throw new InvalidOperationException($"Bad notification for startForeground: invalid channel for service notification: {notification.ChannelId}");
        notification.Owner = service.GetType();
        Notifications.Posted[id] = notification;
        Print($"[notification] {notification}");
    }

    class MainContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnMainThread)
                d(state);
            else
                Run(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Dialog(string title, string message, string[] buttons)
    {
        public string Title => title;
        public string Message => message;
        public string[] Buttons => buttons;
        internal readonly TaskCompletionSource<string> Result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public override string ToString() =>
            $"[dialog] {title}: {message} " + (buttons == null ? "(type the answer)" : string.Join(" ", buttons.Select(b => $"[{b}]")));
    }
}
