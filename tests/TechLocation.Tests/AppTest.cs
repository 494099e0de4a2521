using Microsoft.AspNetCore.Builder;
using TechLocation.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TechLocation.Tests;

/// <summary>
/// Each test starts the app on the stand-in device as Android does, against the stand-in back end
/// started in this process; the app's settings point at it.
/// </summary>
public abstract class AppTest
{
    protected static readonly Backend Server = new();
    static readonly string ServerUrl;
    static WebApplication _server;

    static AppTest()
    {
        _server = Server.Start("http://127.0.0.1:0");
        ServerUrl = _server.Urls.First();
        foreach (var setting in new[] { "TECHAPP_API_URL", "TECHAPP_GPS_URL", "TECHAPP_WEB_URL" })
            Environment.SetEnvironmentVariable(setting, ServerUrl);
    }

    protected AppTest()
    {
        (Server.Version, Server.ForceUpdate, Server.ApiKey) = ("1.0.0", false, "YOUR_API_KEY");
        (Server.CurrentStatus, Server.EnRouteServiceEventId, Server.EnRouteTechnicianId) = ("Assigned", "", "");
        Server.Locations.Clear();
        Server.Errors.Clear();
        Server.Uploads.Clear();
    }

    protected static string Screen => Device.Screen();
    protected static string Transcript => Device.Transcript.ToString();
    protected static string DialogTitle => Device.Dialogs.FirstOrDefault()?.Title;

    /// <summary>Starts the app and answers its two permission requests.</summary>
    protected static void Start(string location = "Allow", string camera = "Allow")
    {
        Device.Boot();
        Device.Answer(location);
        Device.Answer(camera);
    }

    /// <summary>Starts the app and opens the web app's page at the path.</summary>
    protected static void OpenWebApp(string path = null)
    {
        Start();
        Device.Tap("My Service Events");
        if (path != null)
            Go(path);
    }

    protected static void Go(string path) => Device.Run(() => Device.Web.Go(path));

    protected static string Evaluate(string script)
    {
        string result = null;
        Device.Run(() => result = Device.Web.EvaluateJavascript(script));
        return result;
    }

    protected static void WaitFor(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < 10000, "timed out");
            Thread.Sleep(20);
        }
    }

    /// <summary>Runs the action while the back end is down.</summary>
    protected static void WhileServerDown(Action action)
    {
        _server.StopAsync().GetAwaiter().GetResult();
        try
        {
            action();
        }
        finally
        {
            _server = Server.Start(ServerUrl);
        }
    }
}
