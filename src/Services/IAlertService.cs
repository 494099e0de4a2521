/*
 * Shows a simple alert: title, message and one dismiss button.
 */
namespace TechLocation.Services;

public interface IAlertService
{
    void ShowAlert(string title, string message, string cancel);
}
