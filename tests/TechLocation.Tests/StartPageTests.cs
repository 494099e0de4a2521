using System.IO.Compression;
using CommunityToolkit.Mvvm.Messaging;
using TechLocation.Models;

namespace TechLocation.Tests;

public class StartPageTests : AppTest
{
    [Fact]
    public void Start_CreatesTheChannelLogsToFilesAndShowsTheStartPage()
    {
        Start();

        Assert.Contains(MainApplication.ChannelId, Device.Notifications.Channels);
        Assert.True(WeakReferenceMessenger.Default.IsRegistered<MessageData>(Device.Activity));
        Assert.Equal(string.Join(Environment.NewLine, "== MainPage ==", "  IXVIRO Technician", "  [My Service Events]", "  [Send Log To IT]", "  1.0.0"), Screen);
        var log = Assert.Single(Directory.GetFiles(Path.Combine(FileSystem.CacheDirectory, "MetroLogs")));
        Assert.Contains("|Information|TechLocation.MainPage|MainPage OnAppearing", File.ReadAllText(log));
    }

    /// <summary>
    /// Versions compare as versions, not as text: 1.0.10 beats 1.0.0, so the forced update shows
    /// Update Required and OK ends the app. For 1.1 unforced, Update Available ends the app only on
    /// Yes. The same version and 2.0-beta raise no update dialog, and the dialog left is the
    /// Permission request.
    /// </summary>
    [Theory]
    [InlineData("1.0.10", true, "OK", true)]
    [InlineData("1.1", false, "Yes", true)]
    [InlineData("1.1", false, "No", false)]
    [InlineData("1.0.0", true, null, false)]
    [InlineData("2.0-beta", true, null, false)]
    public void VersionCheck_NewerForcedOrAcceptedEndsTheAppElseGoesOnToPermissions(string version, bool force, string answer, bool ends)
    {
        (Server.Version, Server.ForceUpdate) = (version, force);
        // Booting without Start leaves the permission dialogs unanswered, so the first dialog is
        // either the update prompt or the permission request.
        Device.Boot();
        if (answer != null)
        {
            Assert.Equal(force ? "Update Required" : "Update Available", DialogTitle);
            Device.Answer(answer);
        }

        Assert.Equal(ends, Device.Ended);
        // The download page opens only when the app ends for an update.
        Assert.Equal(ends, Transcript.Contains("[opens] https://techmobile.ixviro.example/android.html"));
        Assert.Equal(ends ? null : "Permission", DialogTitle);
    }

    [Fact]
    public void VersionCheck_WithTheServerDownGoesOnToPermissions()
    {
        Server.ForceUpdate = true;
        // With the back end stopped the version check fails, and the forced flag must not end the
        // app.
        WhileServerDown(Device.Boot);

        Assert.False(Device.Ended);
        Assert.Equal("Permission", DialogTitle);
    }

    [Fact]
    public void Permissions_RefusedShowTheNotesAndRequestingAgainGivesPermissionRequired()
    {
        Start(location: "Allow", camera: "Deny");
        Assert.Contains("Location and camera permissions are required.", Screen);
        Assert.DoesNotContain("[My Service Events]", Screen);

        Device.Tap("Request Permissions");
        Device.Answer("Deny");

        Assert.Equal("Permission Required", DialogTitle);
        Device.Answer("OK");
        Device.Tap("Request Permissions");
        Device.Answer("Allow");
        Assert.Null(DialogTitle);
        Assert.Contains("[My Service Events]", Screen);
        Assert.DoesNotContain("[Request Permissions]", Screen);
    }

    [Fact]
    public void ServiceEvents_OpenTheWorkOrdersWhoseVersionCheckEndsTheAppOnlyWhenForced()
    {
        Start();
        // The version is raised after start-up, so the start page's check has already passed. Only
        // the work orders page sees the new version, and it ends the app once the update is
        // forced.
        Server.Version = "2.0";

        Device.Tap("My Service Events");
        Assert.Contains("== Technician Service Events ==", Screen);
        Assert.Contains("web: https://tech.privenex.example/technicians/getworkorders", Screen);
        Assert.False(Device.Ended);

        Server.ForceUpdate = true;
        Device.Pull();
        Assert.Equal("Update Required", DialogTitle);
        Device.Answer("OK");
        Assert.True(Device.Ended);
    }

    [Fact]
    public void SendLog_UploadsTheZippedLogsUnderTheUserAndCompany()
    {
        Start();
        Device.Tap("Send Log To IT");
        Assert.Contains("(spinner)", Screen);
        // The answers go to the user name and company prompts; the space in the name comes back as
        // an underscore in the upload's TechId.
        Device.Answer("bob smith");
        Device.Answer("IXVIRO");

        Assert.Equal("Log file successfully uploaded!", Device.Dialogs.Single(d => d.Title == "Log Upload").Message);
        Assert.DoesNotContain("(spinner)", Screen);
        var upload = Assert.Single(Server.Uploads);
        Assert.Equal(("IXVIRO", "bob_smith"), (upload.Company, upload.TechId));
        Assert.StartsWith(DateTime.UtcNow.ToString("MMddyyyyHH"), upload.FileName);
        using var zip = new ZipArchive(new MemoryStream(upload.Content));
        Assert.Contains("ShareLogClicked", new StreamReader(zip.Entries.Single().Open()).ReadToEnd());
    }

    [Fact]
    public void SendLog_WithoutACompanyUploadsNothing()
    {
        Start();
        Device.Tap("Send Log To IT");
        Device.Answer("bob");
        // Cancelling the company prompt stops the upload with a User Information Error dialog.
        Device.Answer("Cancel");

        Assert.Equal("User Information Error", DialogTitle);
        Assert.Empty(Server.Uploads);
    }

    [Fact]
    public void SendLog_ARefusedUploadIsReportedToTheErrorLog()
    {
        Start();
        // With both preferences set no prompts appear; the back end refuses this name, and the app
        // reports the failure both in a dialog and to the error log.
        Preferences.Set("Username", "bob#2");
        Preferences.Set("UserCompany", "IXVIRO");
        Device.Tap("Send Log To IT");

        Assert.StartsWith("There was an error uploading the log file.", Device.Dialogs.Single(d => d.Title == "Log Upload").Message);
        Assert.StartsWith("Error Technician UploadLogFileAsync file: ", Assert.Single(Server.Errors));
    }
}
