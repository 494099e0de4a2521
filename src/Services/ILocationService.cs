/*
 * Starts and stops tracking for a service event and technician, raising position and on/off
 * events.
 */
using TechLocation.Models;

namespace TechLocation.Services;

public interface ILocationService
{
    event EventHandler<DeviceLocationModel>? LocationChanged;
    event EventHandler<bool>? LocationMonitoringChanged;

    void Start(string ServiceEventId, string TechnicianId);
    void Stop();
}
