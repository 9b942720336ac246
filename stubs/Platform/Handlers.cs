// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using Microsoft.Maui.Handlers;
namespace FacebookLivePrinter.Platform;

// Platform "views" are plain objects; empty mappers so nothing is pushed to a platform.
public sealed class StubWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, StubWindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}
public sealed class StubPageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, StubPageHandler>())
{
    protected override object CreatePlatformView() => new();
}

// Named font sizes (FontSize="Subtitle") in device-independent units.
#pragma warning disable CS0612, CS0618
public sealed class FontNamedSizeService : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium or NamedSize.Body => 16,
        NamedSize.Large => 20, NamedSize.Subtitle => 18, NamedSize.Title => 22, NamedSize.Header => 24, _ => 14,
    };
}
#pragma warning restore CS0612, CS0618

// The application: Application.Current.Quit() reaches the platform as the Terminate command.
public sealed class StubApplicationHandler() : ElementHandler<IApplication, object>(
    new PropertyMapper<IApplication, StubApplicationHandler>(),
    new CommandMapper<IApplication, StubApplicationHandler> { ["Terminate"] = (h, _, _) => h.Quit?.Invoke() })
{
    public Action? Quit;
    protected override object CreatePlatformElement() => new();
}