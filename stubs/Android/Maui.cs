// Stand-in for MAUI's Android layer: MauiApplication, MauiAppCompatActivity, MauiWebChromeClient,
// the main thread's dispatcher and the handlers that put each element of the window on the device.
using Device = Android.Device;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }
        internal IMauiContext MauiContext { get; private set; }

        /// <summary>
        /// Ignores both arguments, whereas MAUI's MauiApplication passes the handle and ownership
        /// on to Android's Application constructor.
        /// </summary>
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            MauiContext = new MauiContext(new DeviceServices(Services));
            Application = Services.GetRequiredService<IApplication>();
            Application.Handler = new DeviceHandler(MauiContext);
            base.OnCreate();
        }
    }

    /// <summary>
    /// Derives from Android.App.Activity, not from AppCompatActivity as MAUI's class does.
    /// </summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        internal IWindow Window { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var context = MauiApplication.Current.MauiContext;
            Window = MauiApplication.Current.Application.CreateWindow(new ActivationState(context));
            Window.Handler = new DeviceHandler(context);
            Window.Created();
        }

        internal void OnResume() => Window.Activated();

        internal void OnPause() => Window.Deactivated();

        internal void OnStop() => Window.Stopped();

        internal void OnRestart() => Window.Resumed();
    }

    /// <summary>
    /// The window's services, with the device's dialogs under the keys that MAUI asks for them.
    /// </summary>
    class DeviceServices(IServiceProvider services) : IKeyedServiceProvider
    {
        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>(async (page, a) =>
                await Device.ShowDialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }.OfType<string>().ToArray()) == a.Accept),
            "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>((page, a) =>
                Device.ShowDialog(a.Title, null, a.Buttons.Append(a.Destruction).Append(a.Cancel).OfType<string>().ToArray())),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>((page, a) => Device.Prompt(a.Title, a.Message)),
            _ => ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey),
        };

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} under {serviceKey}");
    }

    /// <summary>
    /// The handler of the application and the window. The window's handler attaches a handler to
    /// each element in it, and to each one added later, such as a page pushed by Shell.
    /// </summary>
    class DeviceHandler : ElementHandler<IElement, object>
    {
        public DeviceHandler(IMauiContext context) : base(ElementMapper) => SetMauiContext(context);

        protected override object CreatePlatformElement() => new();

        protected override void ConnectHandler(object platformView)
        {
            if (VirtualView is Window window)
            {
                window.DescendantAdded += (s, e) => Attach(e.Element);
                Attach(window);
            }
        }

        void Attach(Element element)
        {
            if (element is VisualElement { Handler: null } view)
            {
                IViewHandler handler = view is WebView ? new DeviceWebViewHandler() : new DeviceViewHandler();
                handler.SetMauiContext(MauiContext);
                view.Handler = handler;
            }
            // Shell's platform view creates the page of the content it shows.
            if (element is ShellContent content)
                ((IShellContentController)content).GetOrCreateContent();
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList())
                Attach(child);
        }
    }

    class DeviceViewHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>
    /// MAUI's WebView on the device's WebView: loads, reloads and runs scripts through it.
    /// </summary>
    class DeviceWebViewHandler() : WebViewHandler(
        new PropertyMapper<IWebView, IWebViewHandler>(Mapper) { ["Source"] = (handler, view) => view.Source?.Load(WebView(handler)) },
        new CommandMapper<IWebView, IWebViewHandler>(CommandMapper)
        {
            ["Reload"] = (handler, view, arg) => WebView(handler).Reload(),
            ["EvaluateJavaScriptAsync"] = (handler, view, arg) =>
            {
                var request = (EvaluateJavaScriptAsyncRequest)arg;
                request.SetResult(WebView(handler).EvaluateJavascript(request.Script));
            },
        })
    {
        static Android.Webkit.WebView WebView(IWebViewHandler handler) => (Android.Webkit.WebView)handler.PlatformView;

        protected override object CreatePlatformView() => new Android.Webkit.WebView(Device.Activity, VirtualView);
    }
}

namespace Microsoft.Maui.Platform
{
    public class MauiWebChromeClient : Android.Webkit.WebChromeClient
    {
        /// <summary>
        /// Ignores the handler, which MAUI's MauiWebChromeClient keeps in order to reach the web
        /// view.
        /// </summary>
        public MauiWebChromeClient(IWebViewHandler handler) { }
    }
}

namespace Microsoft.Maui.Dispatching
{
    /// <summary>
    /// The main thread's dispatcher: work is queued to the device's main thread.
    /// </summary>
    class DeviceDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !Device.OnMainThread;

        public IDispatcher GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            Device.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Device.Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer();

        class Timer : IDispatcherTimer
        {
            System.Threading.Timer _timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler Tick;

            public void Start() => _timer ??= new(_ => Device.Post(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
