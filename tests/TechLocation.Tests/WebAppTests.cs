/*
 * Tests that drive the web app on a simulated device and check the effects through Preferences,
 * SecureStorage, the fake Server, the page and the Transcript log. They cover stored logins,
 * exposed device info, location tracking tied to work-order status pages, reload on resume and on
 * pull, photo picking and camera permission. Each test opens the web app before using Go, Device
 * or Server.
 */
using System.Text.RegularExpressions;
using Android.Webkit;

namespace TechLocation.Tests;

public class WebAppTests : AppTest
{
    /// <summary>
    /// The two routes differ only in status: opening EnRoute starts tracking and going to Arrived
    /// ends it, as the tests below show.
    /// </summary>
    const string EnRoute = "/technicians/updateworkorderstatus?serviceEventId=42&technicianId=tech-7&status=En Route";
    const string Arrived = "/technicians/updateworkorderstatus?serviceEventId=42&technicianId=tech-7&status=Arrived";

    /// <summary>
    /// Evaluate returns the value in quoted form, so the asserts expect values like "\"bob\""
    /// rather than bare text.
    /// </summary>
    static string Input(string id) => Evaluate($"document.getElementById('{id}').value");

    /// <summary>
    /// Counts regex matches in the whole Transcript. With the "[web] ... path" patterns below this
    /// counts page loads, e.g. 2 for a first load plus one reload.
    /// </summary>
    static int Count(string pattern) => Regex.Matches(Transcript, pattern).Count;

    [Fact]
    public void Login_IsStoredWhenLeftAndFilledInOnReturn()
    {
        OpenWebApp("/identity/account/login");
        // A password set in Preferences beforehand lets the test show it is gone once the new
        // login is stored.
        Preferences.Set("UserPassword", "old");
        Device.Run(() =>
        {
            Device.Web.Type("Input_UserName", "bob");
            Device.Web.Type("Input_Password", "secret");
            Device.Web.Type("Input_Company", "IXVIRO");
        });
        // Leaving the login page is what stores the typed fields, so the asserts come after this
        // navigation.
        Go("/technicians/getworkorders");

        Assert.Equal(("bob", "IXVIRO"), (Preferences.Get("Username", ""), Preferences.Get("UserCompany", "")));
        Assert.Equal("secret", SecureStorage.Default.GetAsync("UserPassword").Result);
        Assert.False(Preferences.ContainsKey("UserPassword"));
        Go("/identity/account/login");
        // Coming back to the login page fills all three fields from storage.
        Assert.Equal(("\"bob\"", "\"secret\"", "\"IXVIRO\""), (Input("Input_UserName"), Input("Input_Password"), Input("Input_Company")));
    }

    [Fact]
    public void Login_ABlankFieldKeepsWhatWasStoredAndAPreferencesPasswordMovesToSecureStorage()
    {
        OpenWebApp();
        Preferences.Set("Username", "bob");
        Preferences.Set("UserPassword", "old");
        Go("/identity/account/login");

        // Opening the login page shows the password from Preferences and moves it to SecureStorage
        // in the same step.
        Assert.Equal("\"old\"", Input("Input_Password"));
        Assert.Equal("old", SecureStorage.Default.GetAsync("UserPassword").Result);
        Assert.False(Preferences.ContainsKey("UserPassword"));
        // A blank username on leaving must not overwrite the stored "bob".
        Device.Run(() => Device.Web.Type("Input_UserName", ""));
        Go("/technicians/getworkorders");
        Assert.Equal("bob", Preferences.Get("Username", ""));
    }

    [Fact]
    public void WorkOrders_ReceiveTheDeviceInfo()
    {
        OpenWebApp();

        Assert.Equal("""{"Model":"Pixel 8","Manufacturer":"Google","Name":"Technician's Pixel","OSVersion":"14","Idiom":"Phone","Platform":"Android"}""", Evaluate("device"));
    }

    [Fact]
    public void EnRoute_TracksTheLocationUntilTheWorkOrderIsOffRoute()
    {
        OpenWebApp(EnRoute);
        var notification = Assert.Single(Device.Notifications.Posted.Values);
        // The notification's content intent must open MainActivity.
        Assert.Equal(("Start Requesting Location Changes", Resource.Drawable.location, typeof(MainActivity)), (notification.Text, notification.Icon, notification.ContentIntent.Intent.Component));

        Device.GpsFix(40.5, -75.25);
        // The location post is asynchronous, so the test polls until the server has one entry.
        WaitFor(() => Server.Locations.Count == 1);
        Assert.Equal("""{"entityId":"42","latitude":40.5,"longitude":-75.25}""", Server.Locations[0].ToJsonString());

        Go(Arrived);
        Assert.Empty(Device.Notifications.Posted);
        Assert.Empty(Device.Gps.Listeners);
    }

    [Fact]
    public void Tracking_StartsOnlyWhenNotTrackingAndStopsOnTheLoginPageOrOnceOffRoute()
    {
        OpenWebApp(EnRoute);
        Go("/technicians/getworkorders");
        // Navigating while already tracking must not request updates a second time, so the count
        // stays 1.
        Assert.Equal(1, Count("updates requested"));

        Go("/identity/account/login");
        Assert.Empty(Device.Gps.Listeners);
        Go(Arrived);
        // The login page already stopped tracking, so reaching Arrived afterwards adds no second
        // removal.
        Assert.Equal(1, Count("updates removed"));
    }

    [Fact]
    public void Tracking_ARefusedLocationIsReportedToTheErrorLog()
    {
        OpenWebApp(EnRoute);
        // Changing the server's key makes the next location post come back Unauthorized.
        Server.ApiKey = "rotated";
        Device.GpsFix(1, 2);

        WaitFor(() => Server.Errors.Count == 1);
        Assert.StartsWith("Technician Location Message: FAILED to update location (tech: tech-7) - status: Unauthorized", Server.Errors[0]);
    }

    [Fact]
    public void Resume_ReloadsThePageButNotThePhotoPage()
    {
        OpenWebApp();
        Device.Pause();
        Device.Resume();
        Assert.Equal(2, Count(@"\[web\] \S*/technicians/getworkorders"));

        Go("/technicians/takephotos");
        Device.Pause();
        Device.Resume();
        // The count stays at 1 because resuming on the photo page does not reload it.
        Assert.Equal(1, Count(@"\[web\] \S*/technicians/takephotos"));
    }

    [Fact]
    public void PullToRefresh_ReloadsAndClearsTheSpinner()
    {
        OpenWebApp();
        Device.Pull();

        Assert.Equal(2, Count(@"\[web\] \S*/technicians/getworkorders"));
        Assert.False(((TechnicianWebViewPage)Device.Page).FindByName<RefreshView>("TechnicianRefreshView").IsRefreshing);
    }

    [Fact]
    public void FileInput_GetsTheTakenPhotoInTheCacheFolderOrNothingWhenCancelledOrFailed()
    {
        OpenWebApp("/technicians/takephotos");
        var photo = Path.GetTempFileName();
        File.WriteAllText(photo, "jpeg");

        Device.Run(Device.Web.ChooseFile);
        Device.Answer("Take Photo");
        Device.Answer(photo);
        var copy = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(photo));
        // The picked file is copied into the cache folder under its own name, and its file URI is
        // handed to the page.
        Assert.Equal(new Uri(copy).AbsoluteUri, Device.Web.Received);
        Assert.Equal("jpeg", File.ReadAllText(copy));

        Device.Run(Device.Web.ChooseFile);
        Device.Answer("Cancel");
        // An empty string means the page was given no file.
        Assert.Equal("", Device.Web.Received);

        Device.Run(Device.Web.ChooseFile);
        Device.Answer("Choose Photo");
        // A path that does not exist counts as a failed pick.
        Device.Answer(photo + ".missing");
        Assert.Equal("", Device.Web.Received);
    }

    [Fact]
    public void VideoCapture_IsGrantedOnlyWhileCameraPermissionIsHeld()
    {
        OpenWebApp();
        PermissionRequest request = null;
        Device.Run(() => request = Device.Web.RequestCamera());
        Assert.True(request.Granted);

        // Only the Camera entry is set to Denied, so the second request is refused.
        Device.Permissions[Device.Permissions.Keys.Single(p => p.Name == "Camera")] = PermissionStatus.Denied;
        Device.Run(() => request = Device.Web.RequestCamera());
        Assert.False(request.Granted);
    }
}
