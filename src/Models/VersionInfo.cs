namespace TechLocation.Models;

/// <summary>
/// Read with default JSON options, so the names are the server's, in lower case.
/// </summary>
public class VersionInfo
{
    public string version { get; set; }
    public bool forceUpdate { get; set; }
}
