/*
 * Start page that, each time it appears, asks the REST service for the latest mobile version and
 * either sends the user to a download page and ends the process or goes on to check
 * location-always and camera permissions. The permission result sets which controls show: three
 * notice elements or the events button. The same check runs again from a button handler, which
 * alerts the user when it still fails. A share-log handler gets the user id and company from
 * preferences or prompts, compresses the logs and uploads them through the REST service.
 */
namespace TechLocation;

using Microsoft.Extensions.Logging;
using TechLocation.Models;

public partial class MainPage : ContentPage
{
    ILogger<MainPage> _logger;
    IRestService _restService;

    public string AppVersion { get; set; }


    public MainPage(ILogger<MainPage> logger, IRestService restService)
    {
	    InitializeComponent();
        _logger = logger;
        _restService = restService;
        AppVersion = AppInfo.Current.VersionString;
        // AppVersion raises no change notification, so it is set before the page becomes its own
        // binding context and the first binding pass sees the value.
        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        _logger.LogInformation("MainPage OnAppearing");
        base.OnAppearing();

        var curVersion = AppInfo.Current.VersionString;
        VersionInfo versionInfo = await _restService.GetMobileVersionAsync();
        string newVersion = "";
        bool forceUpdate = true;
        // A null result is treated as being on the current version with no forced update, so the
        // flow falls through to the permission check.
        if (versionInfo != null)
        {
            newVersion = versionInfo.version;
            forceUpdate = versionInfo.forceUpdate;
        }
        else
        {
            newVersion = curVersion;
            forceUpdate = false;
        }

        string updateURL = "https://techmobile.ixviro.example/android.html";

        // Both strings go through System.Version, so "1.2.10" is newer than "1.2.9"; a string that
        // isn't a dotted number counts as no newer version.
        if (IsOlderVersion(curVersion, newVersion))
        {
            // A forced update leaves no choice: after the alert the download page opens and the
            // process is killed, and the return keeps the permission requests from running.
            if (forceUpdate)
            {
                await DisplayAlert("Update Required", "A new version of the app is available. Please download the latest version to continue using the app.", "OK");
                await Launcher.OpenAsync(new Uri(updateURL));
                CloseApp();
			    return;	
            }
            else
            {
                // Answering No skips the update and falls through to the permission check, so the
                // app stays usable on the older version.
                var updateAccepted = await DisplayAlert("Update Available", "A new version of the app is available. Do you want to update now?", "Yes", "No");
                if (updateAccepted)
                {
                    await Launcher.OpenAsync(new Uri(updateURL));
                    CloseApp();
					return;
				}
            }
        }

        await CheckAllPermissions();
    }

	/// <summary>
	/// Location is checked before camera, and each is requested only when not already granted. Both
	/// must end Granted for the events button to show; otherwise the three notices show instead.
	/// The returned bool lets RequestPermissionsClicked decide whether to send the user to
	/// settings.
	/// </summary>
	private async Task<bool> CheckAllPermissions()
	{
        _logger.LogInformation("CheckAllPermissions");

        var locationStatus = await CheckPermission<Permissions.LocationAlways>();
        var cameraStatus = await CheckPermission<Permissions.Camera>();

        bool locationGranted = IsGranted(locationStatus);
        bool cameraGranted = IsGranted(cameraStatus);

        if (!locationGranted)
        {
            _logger.LogInformation("Location permission is NOT granted.");
        }

        if (!cameraGranted)
        {
            _logger.LogInformation("Camera permission is NOT granted.");
        }

        if (locationGranted && cameraGranted)
        {
            NeedPermissions1.IsVisible = false;
            NeedPermissions2.IsVisible = false;
            NeedPermissions3.IsVisible = false;

            TechServiceEventsButton.IsVisible = true;
        }
        else
        {
            NeedPermissions1.IsVisible = true;
            NeedPermissions2.IsVisible = true;
            NeedPermissions3.IsVisible = true;

            TechServiceEventsButton.IsVisible = false;
        }

        return locationGranted && cameraGranted;
    }

    private async Task<PermissionStatus> CheckPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<TPermission>();
        // Requesting only when the status is not Granted avoids a system prompt each time the page
        // appears.
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<TPermission>();
        }
        return status;
    }

    private static bool IsGranted(PermissionStatus status)
    {
        return status == PermissionStatus.Granted;
    }

    private async void RequestPermissionsClicked(object sender, EventArgs e)
    {
        _logger.LogInformation("RequestPermissionsClicked");

        var permissionsGranted = await CheckAllPermissions();

        // This alert appears only when the retried check still leaves a permission ungranted.
        if (!permissionsGranted)
            App.AlertSvc.ShowAlert("Permission Required", "In order to use IXVIRO Technician you need to go to settings and enable location (always) and camera permissions.", "OK");
    }

    private async void TechServiceEventsClicked(object sender, EventArgs e)
    {
        await NavigateToTechWebAppAsync();
    }

	private async void ShareLogClicked(object sender, EventArgs e)
	{
		// The spinner covers the whole prompt, compress and upload sequence and is hidden after
		// either the upload or the error alert.
		SpinnerGrid.IsVisible = true;
        Spinner.IsRunning = true;

		_logger.LogInformation("ShareLogClicked");

        string username = Preferences.Get("Username", "");
	    string company = Preferences.Get("UserCompany", "");
	    if (string.IsNullOrWhiteSpace(username))
	    {
		    // A cancelled prompt returns null, which the whitespace check before the upload
		    // rejects.
		    username = await DisplayPromptAsync(
				"What Is Your User Id?",      // Title
		        "This is the Id you login with.",             // Message
		        "OK",                  // Accept button label
		        "Cancel"               // Cancel button label
		        );
	    }
	    if (string.IsNullOrWhiteSpace(company))
	    {
		    var companySeclections = new string[] { "IXVIRO", "STMP" };
		    company = await DisplayActionSheet("What company are you with?", "Cancel", null, companySeclections);
		    // Picking the cancel entry returns its label, so it is mapped to empty to fail the
		    // check below.
		    if (company == "Cancel")
			    company = "";
	    }
		// Logs are compressed even when the user details are missing; the stream is only used when
		// the upload goes ahead.
		var stream = await new MetroLog.Maui.LogController().GetCompressedLogs();
        if (!String.IsNullOrWhiteSpace(username) && !String.IsNullOrWhiteSpace(company))
			await _restService.UploadLogFileAsync(stream, username, company);
        else
            await DisplayAlert("User Information Error", "You must include a valid User Id and Company", "OK");

		SpinnerGrid.IsVisible = false;
		Spinner.IsRunning = false;
	}

    async Task NavigateToTechWebAppAsync()
    {
        _logger.LogInformation("NavigateToTechWebAppAsync");

		await Shell.Current.GoToAsync("TechEvents");
    }

    bool IsOlderVersion(string curVersion, string newVersion)
    {
        // Example: "2.0" against "2.0.0" gives true, because a missing build part compares lower
        // than 0. A single number such as "3" does not parse and gives false.
        if (!Version.TryParse(curVersion, out var cur) || !Version.TryParse(newVersion, out var next))
            return false;

        return cur < next ;
    }

    void CloseApp()
	{
        // Ends the Android process at once, so none of the page's later lifecycle code runs.
        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
    }
}
