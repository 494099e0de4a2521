namespace TechLocation.Services;

public class AlertService : IAlertService
{
    /// <summary>
    /// Dispatched to the current page's thread and not awaited, so it can be called from any thread.
    /// </summary>
    public void ShowAlert(string title, string message, string cancel)
    {
        var page = Shell.Current.CurrentPage;
        page.Dispatcher.Dispatch(async () => await page.DisplayAlert(title, message, cancel));
    }
}
