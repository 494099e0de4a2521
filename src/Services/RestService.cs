/*
 * Sends the app's HTTP calls to two hosts, each read from an environment variable with a fallback,
 * and logs each outcome. One shared HttpClient with an X-API-Key default header serves the
 * location post, the error log call and the log upload. The version check builds its own client
 * with a Token header instead. Every method catches any exception, logs its message and returns
 * null. A non-success status is handed back as the response itself, except in the version check,
 * which returns null. The upload reports failures through the error log call and then shows an
 * alert.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using TechLocation.Models;
using TechLocation.Services;

namespace TechLocation.Services;

public class RestService : IRestService
{
    // The hosts, unless TECHAPP_API_URL and TECHAPP_GPS_URL name others.
    static readonly string TechHost = Environment.GetEnvironmentVariable("TECHAPP_API_URL") ?? "https://tech.example";
    /// <summary>
    /// Both hosts are read once as static readonly fields. Only SaveCurrentLocationAsync posts to
    /// this one; every other call goes to TechHost.
    /// </summary>
    static readonly string LocationHost = Environment.GetEnvironmentVariable("TECHAPP_GPS_URL") ?? "https://api-internal.example";
    /// <summary>
    /// Shared by every method except GetMobileVersionAsync, so the header added in the constructor
    /// goes out with each of those requests.
    /// </summary>
    HttpClient _client;
    /// <summary>
    /// Camel-case naming is used only when serializing locations; the version check deserializes
    /// with the default options.
    /// </summary>
    JsonSerializerOptions _serializerOptions;
    private readonly IAlertService _alertService;
    private readonly ILogger<RestService> _logger;
    public RestService(ILogger<RestService> logger, IAlertService alertService)
    {
        _logger = logger;
        _alertService = alertService;
        _client = new HttpClient();
        _serializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
        };
        _client.DefaultRequestHeaders.Add("X-API-Key", "YOUR_API_KEY");
    }

    public async Task<VersionInfo> GetMobileVersionAsync()
    {
        Uri uri = new Uri($"{TechHost}/Admin/GetMobileVersion");

        try
        {
            using HttpClient client = new();
            client.DefaultRequestHeaders.Add("Token", "YOUR_TOKEN");

            HttpResponseMessage response = await client.GetAsync(uri);

            if (response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                // The default options make JSON property names match VersionInfo's property names
                // case-sensitively. A body that is the literal null also yields null.
                return JsonSerializer.Deserialize<VersionInfo>(content);
            }
            else
            {
                _logger.LogError("Failed to fetch mobile version information: {0}", response.StatusCode);
                return default;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Error while fetching mobile version: {0}", ex.Message);
            return default;
        }
    }
    public async Task<HttpResponseMessage> SaveCurrentLocationAsync(LocationDto location)
    {
        Uri uri = new Uri($"{LocationHost}/prod/v2/api/GPSLocation");

        try
        {
            // The location is wrapped in an object under the key "source". The camel-case policy
            // renames the location's properties but not this dictionary key.
            var values = new Dictionary<string, LocationDto>
            {
                { "source", location }
            };

            string json = JsonSerializer.Serialize(values, _serializerOptions);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await _client.PostAsync(uri, content);

            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation($"Location successfully saved.");
            }
            // The response is returned whatever its status, so callers must check it; null comes
            // only from an exception.
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError("ERROR SaveCurrentLocationAsync - {0}", ex.Message);
            return default;
        }
    }
    public async Task<HttpResponseMessage> LogErrorAsync(string message)
    {
        // The message is escaped into the query string, and a null message sends an empty one.
        Uri uri = new Uri($"{TechHost}/error/logerror?message={Uri.EscapeDataString(message ?? string.Empty)}");
        try
        {
            HttpResponseMessage response = await _client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation($"Message successfully logged.");
            }
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError("ERROR LogErrorAsync - {0}", ex.Message);
            return default;
        }
    }

    public async Task<HttpResponseMessage> UploadLogFileAsync(MemoryStream fileStream, string username, string company)
    {
        // Only spaces in the username are changed, each to an underscore; the company goes into
        // the query as given.
        var techName = username.Replace(" ", "_");
        Uri uri = new Uri($"{TechHost}/error/uploadtechnicianlogfile?techId={techName}&company={company}");
        // "HH" is the 24-hour clock, so the name gives the hour of the upload.
        var filename = DateTime.UtcNow.ToString("MMddyyyyHHmmss") + ".zip";

        try
        {
            using var form = new MultipartFormDataContent();
            using var streamContent = new StreamContent(fileStream);
            // The stream is copied into a byte array so it can be sent as a ByteArrayContent with
            // its own application/zip type under the form field "file".
            var fileBytes = await streamContent.ReadAsByteArrayAsync();
            using var fileContent = new ByteArrayContent(fileBytes);

            fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/zip");
            form.Add(fileContent, "file", filename);

            var result = await _client.PostAsync(uri, form);
            var msg = "Log file successfully uploaded!";

            if (result.IsSuccessStatusCode)
            {
                _logger.LogInformation("Uploaded Log file: {0}", filename);
            }
            else
            {
                msg = "There was an error uploading the log file.  Be sure you have internet access and try again.";
                var id = "Error Technician UploadLogFileAsync file: " + filename;
                _logger.LogError(id);
                // A failed upload is also reported through LogErrorAsync on the same client, and
                // the result of that call is not checked.
                await LogErrorAsync(id);
            }
            // The alert appears for both success and failure statuses but not on an exception,
            // which jumps straight to the catch.
            _alertService.ShowAlert("Log Upload", msg, "OK");
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("ERROR UploadLogFileAsync - {0}", ex.Message);
            return default;
        }
    }
}
