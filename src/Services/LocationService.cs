/*
 * Platform-neutral half of LocationService. Start stores the service event and technician ids,
 * begins platform updates and raises LocationMonitoringChanged with true. Stop ends the updates
 * and raises it with false. Each fix reaches OnLocationChangedAsync, which posts the event id and
 * coordinates through IRestService. If that post fails, the failure goes to the local logger and
 * then to the server's error log.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using TechLocation.Models;

namespace TechLocation.Services;

public partial class LocationService : ILocationService {

    public event EventHandler<DeviceLocationModel>? LocationChanged;
    public event EventHandler<bool>? LocationMonitoringChanged;

    public LocationService(
        ILogger<LocationService> logger,
        IRestService restService
    ) {
        _restService = restService;
        _logger = logger;
    }

    public async void Start(string ServiceEventId, string TechnicianId) {
        _serviceEventId = ServiceEventId;
        _technicianId = TechnicianId;

        // The ids are stored before updates are requested, so even the first fix finds them set
        // for the DTO and the failure message.
        AndroidStart();
        _logger.LogInformation("Location Tracking Started... techId: {0}  eventId: {1}", _technicianId, _serviceEventId);
        LocationMonitoringChanged?.Invoke(this, true);
    }

    public void Stop() {
        AndroidStop();
        _logger.LogInformation("Location Tracking stopped.");
        LocationMonitoringChanged?.Invoke(this, false);
    }

    protected virtual void OnLocationMonitoringChangedAsync(bool e) {
        _logger.LogInformation("Location Monitoring Changed: {0}", e);
        LocationMonitoringChanged?.Invoke(this, e);
    }

    protected virtual async Task OnLocationChangedAsync(DeviceLocationModel e) {

        _logger.LogInformation(@"Location Changed: {0}/{1}", e.Latitude.ToString(), e.Longitude.ToString());

        // EntityId carries the service event id rather than the technician id. The technician id
        // appears only in the failure text.
        var dto = new LocationDto() {
            EntityId = _serviceEventId,
            Latitude = e.Latitude,
            Longitude = e.Longitude
        };
        // Any failure is logged locally and then sent to the server's error log. If that also
        // fails, the local entry gives the error log's status.
        var response = await _restService.SaveCurrentLocationAsync(dto);
        if (!response.IsSuccessStatusCode) {
            var message = $"FAILED to update location (tech: {_technicianId}) - status: {response.StatusCode} message: {response.RequestMessage}";
            _logger.LogError(message);
            var errorResult = await _restService.LogErrorAsync("Technician Location Message: " + message);
            if (!errorResult.IsSuccessStatusCode) {
                _logger.LogError("Log Error FAILED.  status: {0} message: {1}", errorResult.StatusCode.ToString(), errorResult.RequestMessage);
            }
        }
    }

}
