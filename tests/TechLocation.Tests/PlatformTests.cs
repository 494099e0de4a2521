/*
 * Tests the activity's file chooser, which is started for a result under request code 100 and
 * recorded in the transcript, and the TextColorTo extension, which reaches its colour while an app
 * runs, gives false when there is no app and throws on a null colour.
 */
using Android.Content;

namespace TechLocation.Tests;

public class PlatformTests : AppTest
{
    [Fact]
    public void ChooseFile_StartsAChooserForAResultUnderRequestCode100()
    {
        Start();
        var activity = (MainActivity)Device.Activity;

        Assert.True(activity.ChooseFile(null, new Intent(activity, typeof(MainActivity)), "Pick a photo"));
        Assert.Contains("[activity] chooser \"Pick a photo\" for MainActivity for result, request code 100", Transcript);
    }

    [Fact]
    public async Task TextColorTo_ReachesTheColourOnTheRunningApp()
    {
        Start();
        var label = new Label { TextColor = Colors.Black };

        Assert.True(await label.TextColorTo(Colors.Red));
        Assert.Equal(Colors.Red, label.TextColor);
    }

    [Fact]
    public async Task TextColorTo_IsFalseWithNoAppAndThrowsOnNull()
    {
        // With no current application, TextColorTo answers false instead of animating.
        Application.Current = null;

        Assert.False(await new Label().TextColorTo(Colors.Red));
        await Assert.ThrowsAsync<ArgumentNullException>(() => new Label().TextColorTo(null));
    }
}
