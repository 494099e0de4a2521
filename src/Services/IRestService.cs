/*
 * Server calls: read the mobile version info, save a location, log an error message and upload a
 * log file.
 */
using TechLocation.Models;

namespace TechLocation.Services;

public interface IRestService
{
    Task<VersionInfo> GetMobileVersionAsync();
    Task<HttpResponseMessage> SaveCurrentLocationAsync(LocationDto location);
    Task<HttpResponseMessage> LogErrorAsync(string message);
    Task<HttpResponseMessage> UploadLogFileAsync(MemoryStream fileStream, string username, string company);
}
