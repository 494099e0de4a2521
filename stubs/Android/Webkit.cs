// Stand-in for Android's WebView (Android.Webkit): AngleSharp loads each page and runs its scripts.
// The web app's pages are read from the stand-in server at TECHAPP_WEB_URL, while the app sees the
// address it named.
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Scripting;
using Jint;
using Jint.Native.Json;
using WebNavigationEvent = Microsoft.Maui.WebNavigationEvent;
using WebNavigationResult = Microsoft.Maui.WebNavigationResult;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";

        readonly string[] _resources;

        internal PermissionRequest(params string[] resources) => _resources = resources;

        public bool? Granted { get; private set; }

        public string[] GetResources() => _resources;

        public void Grant(string[] resources)
        {
            Granted = true;
            Device.Print($"[web] {string.Join(", ", resources)} granted");
        }

        public void Deny()
        {
            Granted = false;
            Device.Print($"[web] {string.Join(", ", _resources)} denied");
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) => request.Deny();

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams : Java.Lang.Object { }
    }

    public static class WebViewExtensions
    {
        /// <summary>
        /// MAUI's portable WebView handler has an object as its platform view; on the device it is a WebView.
        /// </summary>
        public static void SetWebChromeClient(this object platformView, WebChromeClient client) => ((WebView)platformView).SetWebChromeClient(client);
    }

    public class WebView : Java.Lang.Object, Microsoft.Maui.IWebViewDelegate
    {
        static readonly HttpClient Http = new();
        static readonly string Server = Environment.GetEnvironmentVariable("TECHAPP_WEB_URL") ?? "https://tech.privenex.example";

        readonly Microsoft.Maui.IWebView _view;
        readonly IBrowsingContext _browser = BrowsingContext.New(Configuration.Default.WithJs());
        WebChromeClient _chromeClient = new();
        IDocument _document;

        public Content.Context Context { get; }
        public string Url { get; private set; }
        public string Received { get; private set; }

        public WebView(Content.Context context, Microsoft.Maui.IWebView view)
        {
            Context = context;
            _view = view;
        }

        public void SetWebChromeClient(WebChromeClient client) => _chromeClient = client;

        public void LoadUrl(string url) => Navigate(url, WebNavigationEvent.NewPage);

        public void LoadHtml(string html, string baseUrl) => throw new NotSupportedException();

        public void Reload() => Navigate(Url, WebNavigationEvent.Refresh);

        /// <summary>
        /// Navigating first (its handler may cancel), then the page is fetched and its scripts run,
        /// then Navigated. Until the new page arrives, the page being left stays loaded.
        /// </summary>
        async void Navigate(string url, WebNavigationEvent navigationEvent)
        {
            if (url == null || _view.Navigating(navigationEvent, url))
                return;
            var result = WebNavigationResult.Success;
            try
            {
                var html = await Http.GetStringAsync(new Uri(new Uri(Server), new Uri(url).PathAndQuery));
                _document = await _browser.OpenAsync(response => response.Content(html).Address(url));
                Url = url;
                Device.Print($"[web] {url}");
            }
            catch (HttpRequestException ex)
            {
                Device.Print($"[web] {url} failed: {ex.Message}");
                result = WebNavigationResult.Failure;
            }
            _view.Navigated(navigationEvent, url, result);
        }

        /// <summary>
        /// Runs the script in the loaded page and answers as Android does: JSON, "null" for nothing or an error.
        /// </summary>
        public string EvaluateJavascript(string script)
        {
            if (_document == null)
                return "null";
            var engine = _browser.GetService<JsScriptingService>().GetOrCreateJint(_document);
            try
            {
                var value = engine.Evaluate(script);
                return value.IsNull() || value.IsUndefined() ? "null" : new JsonSerializer(engine).Serialize(value).ToString();
            }
            catch (Jint.Runtime.JavaScriptException)
            {
                return "null";
            }
        }

        public void Type(string id, string text) => ((IHtmlInputElement)_document.GetElementById(id)).Value = text;

        public void Go(string path) => LoadUrl(new Uri(new Uri(Url), path).AbsoluteUri);

        /// <summary>A tap on the page's file input.</summary>
        public void ChooseFile()
        {
            Received = null;
            _chromeClient.OnShowFileChooser(this, new FileCallback(this), new WebChromeClient.FileChooserParams());
        }

        /// <summary>The page asking for the camera's video.</summary>
        public PermissionRequest RequestCamera()
        {
            var request = new PermissionRequest(PermissionRequest.ResourceVideoCapture);
            _chromeClient.OnPermissionRequest(request);
            return request;
        }

        class FileCallback(WebView webView) : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value)
            {
                webView.Received = value is Java.Lang.Array files ? string.Join(" ", files.Items.Select(f => f.ToString())) : "";
                Device.Print("[web] the page receives " + (webView.Received == "" ? "no file" : webView.Received));
            }
        }
    }
}
