/*
 * Hosts the MAUI app on Android and starts or stops the location foreground service when a
 * MessageData message arrives on the default weak-reference messenger. A start message's text
 * reaches ForeService as the "inputExtra" extra and becomes its notification text.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using CommunityToolkit.Mvvm.Messaging;
using TechLocation.Services;
using TechLocation.Models;
using Android.Webkit;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using TechLocation.Platforms.Android.Handlers;

namespace TechLocation
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Request code attached to each chooser that ChooseFile starts.
        /// </summary>
        private int _requestCode = 100;

        public MainActivity()
        {
            // Registered once per activity instance. The weak-reference messenger does not keep
            // the activity alive, and the message's Start flag chooses between starting and
            // stopping the service.
            WeakReferenceMessenger.Default.Register<MessageData>(this, (recipient, message) =>
            {
                if (message.Start)
                    StartService(message.Message);
                else
                    StopService();
            });
        }

        private void StartService(string input)
        {
            Intent serviceToStart = new Intent(this, typeof(ForeService));
            // This key must match the one ForeService reads in OnStartCommand.
            serviceToStart.PutExtra("inputExtra", input);
            StartService(serviceToStart);
        }

        private void StopService()
        {
            Intent serviceToStop = new Intent(this, typeof(ForeService));
            StopService(serviceToStop);
        }

        /// <summary>
        /// Opens a system chooser for the given intent and returns true at once. Any result arrives
        /// later through the activity's result path under request code 100.
        /// </summary>
        public bool ChooseFile(IValueCallback filePathCallback, Intent intent, string title)
        {
            this.StartActivityForResult(Intent.CreateChooser(intent, title), _requestCode);
            return true;
        }
    }
}
