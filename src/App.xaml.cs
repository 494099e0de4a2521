namespace TechLocation;

public partial class App : Application
{
    /// <summary>
    /// Static so pages can show alerts and follow the window without holding the services.
    /// </summary>
    public static Services.IAlertService AlertSvc { get; private set; }
    public static Window Window { get; private set; }

    public App(Services.IAlertService alertService)
    {
        InitializeComponent();
        AlertSvc = alertService;
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        Window = new Window(new AppShell());
        return Window;
    }
}
