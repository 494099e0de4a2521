/*
 * Payload of ILocationService.LocationChanged: one position plus its bearing.
 */
namespace TechLocation.Models;

public record DeviceLocationModel(double Latitude, double Longitude, double Bearing);
