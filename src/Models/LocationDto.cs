/*
 * Settable body for IRestService.SaveCurrentLocationAsync: an entity id and position.
 */
namespace TechLocation.Models;

public class LocationDto
{
    public string EntityId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
