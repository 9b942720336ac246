// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using Microsoft.Maui.Dispatching;
namespace FacebookLivePrinter.Platform;

/// <summary>
/// The host's part in one call, in the order the platform does it: the UI dispatcher, the app's
/// own CreateMauiApp, the Essentials stand-ins, then the window with its stub handlers. Toasts,
/// popups and saved files of the toolkit go to the scripted user's log.
/// </summary>
public static class Phone
{
    /// <summary>What the host does when the app quits (the example ends its run).</summary>
    public static Action? Quit;

    public static Window Start(UiLoop ui, Func<MauiApp> createMauiApp, string dataFolder, ScriptedUser user)
    {
        DispatcherProvider.SetCurrent(new HeadlessDispatcherProvider(new HeadlessDispatcher(ui)));
#pragma warning disable CS0612, CS0618
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontNamedSizeService());
#pragma warning restore CS0612, CS0618
        CommunityToolkit.Maui.ToolkitLog.Shown += user.Print;
        CommunityToolkit.Maui.Storage.FileSaver.Folder = Path.Combine(dataFolder, "saved");
        var mauiApp = createMauiApp();
        EssentialsInstaller.InstallAll(dataFolder, user);
        var platform = new HeadlessPlatform { Context = new MauiContext(new HostServices(mauiApp.Services, AlertSubscriptionProxy.Create(user))) };
        var window = platform.Start(mauiApp.Services);
        var app = (Application)window.Parent!;
        var handler = new StubApplicationHandler { Quit = () => { user.Print("quit"); Quit?.Invoke(); } };
        handler.SetMauiContext(platform.Context);
        app.Handler = handler;
        return window;
    }
}