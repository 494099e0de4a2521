// Starts the stand-in back end on TECHAPP_SERVER_URL (http://127.0.0.1:5080 by default), with the
// mobile version it answers and, with --force, that version forced.
using TechLocation.Server;

var backend = new Backend { Version = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "1.0.0", ForceUpdate = args.Contains("--force") };
var app = backend.Start(Environment.GetEnvironmentVariable("TECHAPP_SERVER_URL") ?? "http://127.0.0.1:5080");
Console.WriteLine($"Stand-in back end on {app.Urls.First()}, mobile version {backend.Version}{(backend.ForceUpdate ? " (forced)" : "")}");
await app.WaitForShutdownAsync();
