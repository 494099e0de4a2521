/*
 * Hosts the technician web app in a WebView and connects it to native features: version checks,
 * saved login values, device details and location tracking. The constructor checks the version,
 * wires pull-to-refresh and resume reloads, then loads the work orders page. Before the login page
 * is left, the Navigating handler copies the typed login values into storage. After a successful
 * load, the Navigated handler refills those values on login pages and sends device details to the
 * work orders page. On the work order pages it also starts or stops the location service from
 * hidden fields. The service's event keeps _monitoringLocationChanges in step with its reported
 * state.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using TechLocation.Models;



namespace TechLocation;

public partial class TechnicianWebViewPage : ContentPage
{
    private readonly Services.ILocationService _locationService;
    /// <summary>
    /// True while TechnicianWebView_Navigated is running its script calls. Any navigation that
    /// starts during that time is cancelled.
    /// </summary>
    private bool _isLoadingPage = false;
    /// <summary>
    /// Changed only by the service's LocationMonitoringChanged event, so it reflects what the
    /// service reports rather than what this page asked for.
    /// </summary>
    private bool _monitoringLocationChanges = false;
    IRestService _restService;

    ILogger<TechnicianWebViewPage> _logger;

    /// <summary>
    /// Lowercased URL of the last successful navigation. During Navigating it still names the page
    /// being left.
    /// </summary>
    private string _currentUrl = string.Empty;

    public TechnicianWebViewPage(Services.ILocationService locationService, ILogger<TechnicianWebViewPage> logger, IRestService restService)
    {
        InitializeComponent();
        _locationService = locationService;
        _locationService.LocationMonitoringChanged += LocationService_MonitoringChanged;
        _logger = logger;
        _restService = restService;

        // Not awaited, since the method is async void, so the web page starts loading while the
        // version request runs.
        CheckVersion();


        System.Windows.Input.ICommand refresh = new Command(() =>
        {
            if (TechnicianWebView.Source != null)
            {
                _logger.LogInformation("Pull to refresh.");
                CheckVersion();

                TechnicianWebView.Reload();
                // Reload is not waited for, so the refresh spinner is cleared as soon as the
                // reload starts.
                TechnicianRefreshView.IsRefreshing = false;
            }
        });

        TechnicianRefreshView.Command = refresh;


        App.Window.Resumed += (s, e) =>
        {
            if (TechnicianWebView.Source != null)
            {
                var isReload = true;

                // On resume, the page is reloaded unless its URL contains one of these two paths.
                // Pages on those paths are left exactly as they were.
                if (_currentUrl.Contains("technicians/takephotos"))
                {
                    isReload = false;
                }

                if (_currentUrl.Contains("technicians/updaterolltime"))
                {
                    isReload = false;
                }


                if (isReload)
                {
                    _logger.LogInformation("App has resumed - refreshing technician webview. current url: " + _currentUrl);
                    TechnicianWebView.Reload();
                }
            }
            else
            {
                _logger.LogInformation("App has resumed - NO refresh");
            }
        };

        string url = "https://tech.privenex.example/technicians/getworkorders";
        TechnicianWebView.Source = url;
    }

    private async void InjectDeviceInfo()
    {
        var model = DeviceInfo.Model;
        var manufacturer = DeviceInfo.Manufacturer;
        var deviceName = DeviceInfo.Name;
        var version = DeviceInfo.VersionString;
        var platform = DeviceInfo.Platform;
        var idiom = DeviceInfo.Idiom;

        // The object literal is built by hand and passed straight into a call to the page's
        // setDevice function. The device name goes through JsonEncodedText.Encode so quotes or
        // backslashes in it don't break the literal.
        var jsonObj = $"{{ \"Model\": \"{model}\", \"Manufacturer\": \"{manufacturer}\", \"Name\": \"{JsonEncodedText.Encode(deviceName)}\", \"OSVersion\": \"{version}\", \"Idiom\": \"{idiom}\", \"Platform\": \"{platform}\" }}";


        // The loaded page must define setDevice. The returned string is only logged.
        var result = await TechnicianWebView.EvaluateJavaScriptAsync("setDevice(" + jsonObj + ")");
        _logger.LogInformation("Device Info logged: {0}", result);
        return;


    }

    public async void CheckVersion()
    {
        var curVersion = AppInfo.Current.VersionString;
        var forceUpdate = true;
        var newVersion = "";

        var version = await _restService.GetMobileVersionAsync();
        if (version != null)
        {
            newVersion = version.version;
            forceUpdate = version.forceUpdate;
        }
        else
        {
            // With no answer from the server, the current version counts as the latest and no
            // update is forced, so the app keeps running.
            newVersion = curVersion;
            forceUpdate = false;
        }


        var updateURL = "https://techmobile.privenex.example/android.html";

        // Versions are compared numerically, so current 1.9.0 against server 1.10.0 counts as
        // older. Only when forceUpdate is also true does the user see the alert, the update page
        // open and the process end. A newer version that is not forced shows nothing.
        if (IsOlderVersion(curVersion, newVersion))
        {
            if (forceUpdate)
            {
                await DisplayAlert("Update Required", "A new version of the app is available. Please download the latest version to continue using the app.", "OK");

                await Launcher.OpenAsync(new Uri(updateURL));

                CloseApp();
            }
        }

    }

    public async void TechnicianWebView_Navigating(object sender, Microsoft.Maui.Controls.WebNavigatingEventArgs e)
    {


        string url = e.Url.ToLower();
        _logger.LogInformation("Begin Navigating to: {0}", url);

        // Cancels new navigations while the Navigated handler is still reading or filling fields
        // on the current page.
        if (_isLoadingPage)
        {
            _logger.LogInformation("Webview is Navigating.  Return from navigating.");
            e.Cancel = true;
            return;
        }


        try
        {
            // _currentUrl still holds the page being left, so the login fields are read here just
            // before the form navigates away. Empty fields leave earlier saved values untouched.
            if (_currentUrl.Contains("login"))
            {
                _logger.LogInformation("Getting preference input values from login javascript.");
                var username = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_UserName').value");
                var pwd = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_Password').value");
                var company = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_Company').value");
                if (!string.IsNullOrWhiteSpace(username) || !string.IsNullOrWhiteSpace(pwd) || !string.IsNullOrWhiteSpace(company))
                {
                    _logger.LogInformation("There are user preference values.  User: {0}  Company: {1}", username, company);
                }
                else
                {
                    _logger.LogInformation("User preference values do NOT exist.");
                }

                if (!string.IsNullOrWhiteSpace(username))
                {
                    Preferences.Set("Username", username);
                }

                if (!string.IsNullOrWhiteSpace(pwd))
                {
                    await SecureStorage.Default.SetAsync("UserPassword", pwd);
                    // The password is kept only in secure storage, so any plain preference copy is
                    // removed.
                    Preferences.Remove("UserPassword");
                }

                if (!string.IsNullOrWhiteSpace(company))
                {
                    Preferences.Set("UserCompany", company);
                }
            }


        }
        catch (Exception ex)
        {
            _logger.LogError("Error in TechnicianWebView_Navigating: {0}", ex.Message);
        }

    }

    /// <summary>
    /// Reads secure storage first. If that is empty, a plain-text value found in Preferences is
    /// moved into secure storage and deleted from Preferences. Returns an empty string when neither
    /// place holds a password.
    /// </summary>
    private async Task<string> GetSavedPasswordAsync()
    {
        var pwd = await SecureStorage.Default.GetAsync("UserPassword");
        if (!string.IsNullOrEmpty(pwd))
            return pwd;

        pwd = Preferences.Get("UserPassword", "");
        if (pwd != string.Empty)
        {
            await SecureStorage.Default.SetAsync("UserPassword", pwd);
            Preferences.Remove("UserPassword");
        }
        return pwd;
    }

    /// <summary>
    /// Version needs two to four numeric parts, or there is no newer version. Missing parts count
    /// as -1, so "1.4" is older than "1.4.0".
    /// </summary>
    private bool IsOlderVersion(string curVersion, string newVersion)
    {
        // If either string fails to parse, there is no update, so a malformed server version never
        // blocks the app.
        if (!Version.TryParse(curVersion, out var currentVersion) || !Version.TryParse(newVersion, out var latestVersion))
            return false;
        return currentVersion < latestVersion;
    }
    /// <summary>
    /// Called from CheckVersion after the update page has been opened; no code after the kill runs.
    /// </summary>
    private void CloseApp()
    {
        // Close the app explicitly
        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
    }

    public async void TechnicianWebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        string url = e.Url.ToLower();

        // The URL is lowercased first. A blank URL sends the view to the login page without
        // setting _isLoadingPage.
        if (string.IsNullOrWhiteSpace(url))
        {
            _logger.LogInformation("Blank URL.  Navigating to LOGIN");
            TechnicianWebView.Source = "https://tech.privenex.example/identity/account/login";
            return;
        }
        // Set before the awaited script calls below. The catch block swallows their errors, so the
        // reset at the end still runs.
        _isLoadingPage = true;

        try
        {
            if (e.Result == WebNavigationResult.Success)
            {
                _logger.LogInformation("Successfully Navigated to: {0}", url);
                // Only successful navigations update _currentUrl, so after a failed one,
                // Navigating and resume still use the previous page.
                _currentUrl = url;

                if (url.Contains("technicians/getworkorders"))
                {
                    // Started without waiting, so it runs alongside the location checks below.
                    InjectDeviceInfo();
                }

                // Track Location
                if (url.Contains("technicians/getworkorders") || url.Contains("technicians/updateworkorderstatus"))
                {
                    var techStatus = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('currentStatus').value");
                    _logger.LogInformation("Technician Event Status: {0}", techStatus);

                    var trackLocationValue = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('TrackLocation').value");

                    var traceVars = "trackLocationValue: " + trackLocationValue +  "    _monitoringLocationChanges: " + _monitoringLocationChanges.ToString();
                    _logger.LogInformation(traceVars);

                    // EvaluateJavaScriptAsync returns the field value as text. Only exactly "True"
                    // starts tracking and "False" stops it; any other value, such as from a
                    // missing field, leaves tracking as it is. The monitoring flag also stops a
                    // second start while the service already reports tracking.
                    if (trackLocationValue == "True" && !_monitoringLocationChanges)
                    {
                        var serviceEventId = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('EnRouteServiceEventId').value");
                        var empGuid = await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('EnRouteTechnicianId').value");
                        // The service event id and technician id come from hidden fields on the
                        // same page.
                        _locationService.Start(serviceEventId, empGuid);
                    }
                    else if (trackLocationValue == "False" && _monitoringLocationChanges)
                    {
                        _locationService.Stop();
                    }
                }

                // Inject USERNAME / PASSWORD / COMPANY
                else if (url.Contains("login"))
                {
                    _logger.LogInformation("Getting Login Information.");

                    // Reaching a login page stops any tracking the service still reports as
                    // running.
                    if (_monitoringLocationChanges == true)
                    {
                        _locationService.Stop();
                        _logger.LogInformation("Stopped Tracking Location.");
                    }

                    
                    var username = Preferences.Get("Username", "");
                    var pwd = await GetSavedPasswordAsync();
                    var company = Preferences.Get("UserCompany", "");

                    _logger.LogInformation("Getting Preferences.  User: {0}  Company: {1}", username, company);

                    if (username != string.Empty)
                    {
                        // JsonSerializer.Serialize turns the saved value into a quoted, escaped
                        // script string, so quotes in it cannot break the statement.
                        await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_UserName').value = " + JsonSerializer.Serialize(username));
                    }

                    if (pwd != string.Empty)
                    {
                        await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_Password').value = " + JsonSerializer.Serialize(pwd));
                    }

                    if (company != string.Empty)
                    {
                        await TechnicianWebView.EvaluateJavaScriptAsync("document.getElementById('Input_Company').value = " + JsonSerializer.Serialize(company));
                    }
                    _logger.LogInformation("Updated login input values.  User: {0}  Company: {1}", username, company);
                }

                else if (url.Contains("updaterolltime"))
                {
                    // rolling update repair times so we know when they are on break, at lunch, repairing.
                    _logger.LogInformation("Updating Repair Detail.");
                }
                else if (url.Contains("takephotos"))
                {
                    // This branch and its neighbours only log; they add no native behaviour for
                    // these pages.
                    _logger.LogInformation("Navigated to takephotos - repair overview.");
                }
                else if (url.Contains("customersignature"))
                {
                    _logger.LogInformation("Updating Signature.");
                }
            }
            else
            {
                // A failed load is logged but leaves _currentUrl and tracking unchanged.
                _logger.LogError("FAILED navigating to {0}.  Result: {1}", url, e.Result.ToString());
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Error in TechnicianWebView_Navigated: {0}", ex.Message);
        }


        _isLoadingPage = false;
        _logger.LogInformation("Navigated to page.  Finished.");
    }



    /// <summary>
    /// Raised by the location service with its new monitoring state. The flag set here guards the
    /// start and stop calls in TechnicianWebView_Navigated.
    /// </summary>
    private void LocationService_MonitoringChanged(object sender, bool e)
    {
        _logger.LogInformation("_monitoringLocationChanges: {0}", e.ToString());
        _monitoringLocationChanges = e;
    }
}
