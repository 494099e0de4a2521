// Stand-in for the device's side of MAUI's Essentials (file system, app and device info,
// preferences, secure storage, launcher), given to MAUI through its own SetDefault / SetCurrent;
// and for Permissions and MediaPicker, replaced in this compilation: MAUI's portable build has no
// hook for Permissions, and its FileResult can't open a file.
using Device = Android.Device;
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel
{
    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Question { get; }
        }

        public class LocationAlways : BasePermission
        {
            internal override string Question => "Allow IXVIRO Technician to access this device's location all the time?";
        }

        public class Camera : BasePermission
        {
            internal override string Question => "Allow IXVIRO Technician to take pictures and record video?";
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(Device.Permissions.GetValueOrDefault(typeof(TPermission), PermissionStatus.Denied));

        /// <summary>
        /// The user answers; the answer holds for later checks.
        /// </summary>
        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            // A dialog appears on every call here, even once granted, whereas MAUI on Android
            // returns Granted without asking when the permission is already held.
            var answer = await Device.ShowDialog("Permission", new TPermission().Question, "Allow", "Deny");
            return Device.Permissions[typeof(TPermission)] = answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
    }
}

namespace Microsoft.Maui.Media
{
    using Microsoft.Maui.Storage;

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => Photo("Camera");

        public static Task<FileResult> PickPhotoAsync() => Photo("Gallery");

        /// <summary>The user names the photo's file; nothing named cancels.</summary>
        static async Task<FileResult> Photo(string source)
        {
            var path = await Device.Prompt(source, "The photo's file");
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }
}

namespace Microsoft.Maui.Storage
{
    public class FileResult(string fullPath)
    {
        public string FileName => Path.GetFileName(fullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(fullPath));
    }
}

namespace Android
{
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Storage;

    class Essentials : IFileSystem, IAppInfo, IDeviceInfo, IPreferences, ISecureStorage, ILauncher
    {
        readonly Dictionary<string, object> _preferences = new();
        readonly Dictionary<string, string> _secure = new();

        public Essentials(string folder)
        {
            CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "files")).FullName;
            foreach (var (type, method) in new[] { (typeof(FileSystem), "SetCurrent"), (typeof(AppInfo), "SetCurrent"), (typeof(DeviceInfo), "SetCurrent"),
                (typeof(Preferences), "SetDefault"), (typeof(SecureStorage), "SetDefault"), (typeof(Launcher), "SetDefault") })
                type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [this]);
        }

        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }
        /// <summary>
        /// No packaged assets: opening throws NotSupportedException and the existence check gives
        /// false, whereas MAUI reads files bundled with the app.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);

        public string PackageName => "com.companyname.techlocation";
        string IAppInfo.Name => "IXVIRO Technician";
        public string VersionString => typeof(Essentials).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];
        Version IAppInfo.Version => new(VersionString);
        public string BuildString => "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Device.Print("[settings] app settings");

        public string Model => "Pixel 8";
        public string Manufacturer => "Google";
        string IDeviceInfo.Name => "Technician's Pixel";
        string IDeviceInfo.VersionString => "14";
        Version IDeviceInfo.Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;

        /// <summary>
        /// The sharedName argument is ignored, so every named store shares one in-memory
        /// dictionary, unlike MAUI, which keeps each shared name apart.
        /// </summary>
        public bool ContainsKey(string key, string sharedName = null) => _preferences.ContainsKey(key);
        public void Remove(string key, string sharedName = null) => _preferences.Remove(key);
        public void Clear(string sharedName = null) => _preferences.Clear();
        public void Set<T>(string key, T value, string sharedName = null) => _preferences[key] = value;
        public T Get<T>(string key, T defaultValue, string sharedName = null) => _preferences.TryGetValue(key, out var value) ? (T)value : defaultValue;

        public Task<string> GetAsync(string key) => Task.FromResult(_secure.GetValueOrDefault(key));
        public Task SetAsync(string key, string value) => Task.FromResult(_secure[key] = value);
        public bool Remove(string key) => _secure.Remove(key);
        public void RemoveAll() => _secure.Clear();

        /// <summary>
        /// Always true here; MAUI asks Android whether some app can handle the URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri)
        {
            Device.Print($"[opens] {uri}");
            return Task.FromResult(true);
        }
        public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }
}
