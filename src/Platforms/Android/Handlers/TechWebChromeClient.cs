/*
 * Lets pages in the MAUI WebView on Android use the camera and upload photos. A page's request for
 * camera capture is granted only when the app itself already holds camera permission. A file
 * chooser request shows a three-button dialog. The photo the user captures or picks is copied into
 * the app cache and handed back to the page as a single file URI. On cancel or error the page gets
 * null instead.
 */
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Media;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace TechLocation.Platforms.Android.Handlers;

internal class TechWebChromeClient : MauiWebChromeClient
{
    MainActivity? _activity;
    /// <summary>
    /// Path of the most recently copied photo. It is set to null when a pick or capture returns
    /// nothing.
    /// </summary>
    string? _photoPath;

    public TechWebChromeClient(IWebViewHandler handler) : base(handler)
    {

    }

    public override void OnPermissionRequest(global::Android.Webkit.PermissionRequest? request)
    {
        foreach (var item in request!.GetResources())
        {
            if (item.Equals(PermissionRequest.ResourceVideoCapture, StringComparison.OrdinalIgnoreCase))
            {
                // Blocks on the asynchronous permission check. When the permission is granted,
                // every resource in the request is granted, not only video capture.
                if (Permissions.CheckStatusAsync<Permissions.Camera>().Result != PermissionStatus.Granted)
                    request.Deny();
                else
                    request.Grant(request.GetResources());
                // Returns after the first video-capture resource, so such a request never reaches
                // the base class. Requests without that resource fall through to the base call
                // below.
                return;
            }
        }
        base.OnPermissionRequest(request);
    }

    public override bool OnShowFileChooser(global::Android.Webkit.WebView? webView, IValueCallback? filePathCallback, WebChromeClient.FileChooserParams? fileChooserParams)
    {
        global::Android.App.AlertDialog.Builder alert = new(webView!.Context);
        alert.SetTitle("Take a Photo or Choose an Existing Photo");
        // The dialog is not cancelable, so it only closes through a button. Each button calls the
        // callback once, which the WebView waits for before it can show another chooser.
        alert.SetCancelable(false);
        alert.SetPositiveButton("Take Photo", async (sender, alertArgs) =>
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                var paths = await LoadPhotoAsync(photo);
                filePathCallback!.OnReceiveValue(paths!);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
                filePathCallback!.OnReceiveValue(null!);
            }
        });
        alert.SetNegativeButton("Choose Photo", async (sender, alertArgs) =>
        {
            try
            {
                var photo = await MediaPicker.PickPhotoAsync();
                var paths = await LoadPhotoAsync(photo);
                filePathCallback!.OnReceiveValue(paths!);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error PickPhotoAsync THREW: " + ex.Message);
                filePathCallback!.OnReceiveValue(null!);
            }
        });
        alert.SetNeutralButton("Cancel", (sender, alertArgs) => { filePathCallback!.OnReceiveValue(null!); });
        alert.Create()!.Show();
        // Returning true tells the WebView that this client will deliver the result through the
        // callback.
        return true;
    }

    async Task<global::Android.Net.Uri[]?> LoadPhotoAsync(FileResult? photo)
    {
        // A null result means the user backed out of capture or picking. The null is passed on to
        // the callback, which the WebView treats as no file chosen.
        if (photo == null)
        {
            _photoPath = null;
            return null;
        }
        // save the file into local storage
        var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);

        // File.Create overwrites any earlier cached file with the same name, so picking the same
        // photo twice reuses one path.
        using (var stream = await photo.OpenReadAsync())
        using (var newStream = File.Create(newFile))
            await stream.CopyToAsync(newStream);

        _photoPath = newFile;

        var imageUri = global::Android.Net.Uri.FromFile(new Java.IO.File(_photoPath));

        global::Android.Net.Uri[] imageUriArray = { imageUri };

        return imageUriArray;
    }

}
