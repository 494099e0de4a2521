/*
 * Android half of the location service. It registers this instance with the system LocationManager
 * for GPS fixes. Each non-null fix becomes a DeviceLocationModel of latitude, longitude and
 * bearing, which goes to the shared OnLocationChangedAsync. AndroidStart and AndroidStop each post
 * a MessageData through the default WeakReferenceMessenger before subscribing or unsubscribing.
 * The manager is fetched once and then reused from _androidLocationManager.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using TechLocation.Models;

namespace TechLocation.Services;

public partial class LocationService : Java.Lang.Object, ILocationListener {

    private LocationManager? _androidLocationManager;
    private readonly IRestService _restService;
    private readonly ILogger<LocationService> _logger;

    private string _technicianId;
    private string _serviceEventId;

    protected void AndroidStart() {
        WeakReferenceMessenger.Default.Send(new MessageData("Start Requesting Location Changes", true));

        // With these arguments, updates come at most every 30 seconds and only after a move of at
        // least 1.0 metre.
        int minTime = 30000; // this is milliseconds
        if (_androidLocationManager == null) {
            _androidLocationManager = (LocationManager)Android.App.Application.Context.GetSystemService("location");
        }
        _androidLocationManager.RequestLocationUpdates("gps", minTime, 1.0f, this);
    }

    protected void AndroidStop() {
        WeakReferenceMessenger.Default.Send(new MessageData("Stop Requesting Location Changes", false));
        // The null-conditional call means stopping before any start leaves the manager untouched.
        _androidLocationManager?.RemoveUpdates(this);
    }

    public void OnLocationChanged(Android.Locations.Location location) {
        if (location != null) {
            OnLocationChangedAsync(
                new DeviceLocationModel(location.Latitude, location.Longitude, location.Bearing)
            );
        }
    }

    public void OnProviderDisabled(string provider) { }

    public void OnProviderEnabled(string provider) { }

    public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }

}
