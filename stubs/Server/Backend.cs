// Stand-in for the back end that the app talks to, which can't be had here: the API that
// RestService calls (the mobile version, GPS locations, the error log, log uploads) and the
// technician web app's pages that the web view shows, with its work orders' state.
using System.Net;
using System.Text.Json.Nodes;

namespace TechLocation.Server;

public class Backend
{
    public string Version { get; set; } = "1.0.0";
    public bool ForceUpdate { get; set; }
    // The key that the location API takes.
    public string ApiKey { get; set; } = "YOUR_API_KEY";

    public List<JsonNode> Locations { get; } = new();
    public List<string> Errors { get; } = new();
    public List<(string Company, string TechId, string FileName, byte[] Content)> Uploads { get; } = new();

    // The work order that is en route, if any, and its technician.
    public string CurrentStatus { get; set; } = "Assigned";
    public string EnRouteServiceEventId { get; set; } = "";
    public string EnRouteTechnicianId { get; set; } = "";

    public WebApplication Start(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.MapGet("/Admin/GetMobileVersion", (HttpRequest request) => request.Headers.ContainsKey("Token")
            ? Results.Json(new { version = Version, forceUpdate = ForceUpdate })
            : Results.Unauthorized());

        app.MapPost("/prod/v2/api/GPSLocation", async (HttpRequest request) =>
        {
            if (request.Headers["X-API-Key"] != ApiKey)
                return Results.Unauthorized();
            var source = (await JsonNode.ParseAsync(request.Body))?["source"];
            if (source == null)
                return Results.BadRequest();
            Print($"location: {source.ToJsonString()}", () => Locations.Add(source));
            return Results.Ok();
        });

        app.MapGet("/error/logerror", (string message) => Print($"error: {message}", () => Errors.Add(message)));

        app.MapPost("/error/uploadtechnicianlogfile", async (HttpRequest request, string techId, string company) =>
        {
            var file = (await request.ReadFormAsync()).Files["file"];
            if (file == null)
                return Results.BadRequest();
            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            Print($"log file: {company}/{techId}/{file.FileName}, {content.Length} bytes", () => Uploads.Add((company, techId, file.FileName, content.ToArray())));
            return Results.Ok();
        });

        app.MapGet("/identity/account/login", () => Page("Log in", """
            <form action="/technicians/getworkorders">
              <input id="Input_UserName" name="UserName" />
              <input id="Input_Password" name="Password" type="password" />
              <input id="Input_Company" name="Company" />
              <button type="submit">Log in</button>
            </form>
            """));

        app.MapGet("/technicians/getworkorders", WorkOrders);

        app.MapGet("/technicians/updateworkorderstatus", (string serviceEventId, string technicianId, string status) =>
        {
            Print($"work order {serviceEventId}: {status}", () =>
            {
                CurrentStatus = status;
                (EnRouteServiceEventId, EnRouteTechnicianId) = status == "En Route" ? (serviceEventId, technicianId) : ("", "");
            });
            return WorkOrders();
        });

        app.MapGet("/technicians/takephotos", () => Page("Photos", """<input id="photos" type="file" accept="image/*" capture="camera" />"""));
        app.MapGet("/technicians/updaterolltime", () => Page("Roll time", "<p>Repair time</p>"));
        app.MapGet("/technicians/customersignature", () => Page("Signature", "<canvas id=\"signature\"></canvas>"));

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    IResult WorkOrders() => Page("Work orders", $$"""
        <input type="hidden" id="currentStatus" value="{{WebUtility.HtmlEncode(CurrentStatus)}}" />
        <input type="hidden" id="TrackLocation" value="{{(EnRouteServiceEventId != "" ? "True" : "False")}}" />
        <input type="hidden" id="EnRouteServiceEventId" value="{{WebUtility.HtmlEncode(EnRouteServiceEventId)}}" />
        <input type="hidden" id="EnRouteTechnicianId" value="{{WebUtility.HtmlEncode(EnRouteTechnicianId)}}" />
        <script>
          var device = null;
          function setDevice(d) { device = d; }
        </script>
        """);

    static IResult Page(string title, string body) =>
        Results.Content($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html");

    IResult Print(string line, Action store)
    {
        lock (this)
            store();
        Console.WriteLine(line);
        return Results.Ok();
    }
}
