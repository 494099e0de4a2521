/*
 * Shell setup: registers the TechEvents route for navigating to TechnicianWebViewPage.
 */
namespace TechLocation;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute("TechEvents", typeof(TechnicianWebViewPage));
    }
}
