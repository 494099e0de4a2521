/*
 * Builds the MAUI app. It installs a custom web chrome client for every WebView, registers fonts,
 * writes logs to files under the cache directory, and registers the services and pages that
 * constructors such as MainPage's receive through dependency injection.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using MetroLog.MicrosoftExtensions;
using MetroLog.Operators;
using Microsoft.Maui.LifecycleEvents;
using Android.Webkit;
using Microsoft.Maui.Handlers;
using WebView = Android.Webkit.WebView;
using TechLocation.Platforms.Android.Handlers;

namespace TechLocation;

public static class MauiProgram
{

	public static IServiceProvider Services { get; private set; }


    public static MauiApp CreateMauiApp()
	{

		// The handler mapper is static, so this mapping applies to every WebView created after it,
		// not just one page's.
		WebViewHandler.Mapper.ModifyMapping("WebChromeClient", (handler, view, args) =>
        {
            handler.PlatformView.SetWebChromeClient(new TechWebChromeClient(handler));
        });

        var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			});

		builder.Logging.AddStreamingFileLogger(options =>
		{
			// Log files older than two days are dropped, and keeping them in the cache directory
			// lets the system clear them too.
			options.RetainDays = 2;
			options.FolderPath = Path.Combine(FileSystem.Current.CacheDirectory, "MetroLogs");

		});
		builder.Services.AddSingleton<ILogOperatorRetriever>(LogOperatorRetriever.Instance);
		builder.Services.AddSingleton<IRestService, RestService>();
		builder.Services.AddSingleton<Services.ILocationService, Services.LocationService>();
		// Pages are transient, so each resolve gets a new instance, while the other registrations
		// are singletons shared app-wide.
		builder.Services.AddTransient<MainPage>();
		builder.Services.AddTransient<TechnicianWebViewPage>();
	    builder.Services.AddSingleton<IMessenger, WeakReferenceMessenger>();
		builder.Services.AddSingleton<Services.IAlertService, Services.AlertService>();

		return builder.Build();
	}
}
