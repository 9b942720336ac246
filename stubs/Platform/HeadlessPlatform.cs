// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using Microsoft.Maui.Platform;
namespace FacebookLivePrinter.Platform;

// Plays the phone: builds the app's window and gives Window + every Page a stub handler.
public sealed class HeadlessPlatform
{
    public required IMauiContext Context { get; init; }
    public bool UseRegisteredHandlers { get; init; }   // variant B: handlers come from ConfigureMauiHandlers
    public Window Window { get; private set; } = null!;
    public Application App { get; private set; } = null!;

    public Window Start(IServiceProvider appServices)
    {
        App = (Application)appServices.GetRequiredService<IApplication>();       // runs App ctor (no handler needed)
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(Context));
        Attach(Window);
        Window.DescendantAdded += (_, e) => { if (e.Element is Page p) Attach(p); };   // pages created later (Shell templates, pushes, modals)
        foreach (var p in Window.GetVisualTreeDescendants().OfType<Page>()) Attach(p);
        if (Window.Page is Shell shell)
        {   // platform renderers instantiate ShellContent templates; do it on start and whenever the current item changes
            RealizeShell(shell);
            ((IShellController)shell).StructureChanged += (_, _) => RealizeShell(shell);
            shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentItem)) RealizeShell(shell); };
        }
        ((IWindow)Window).Created();     // -> Application.OnStart
        ((IWindow)Window).Activated();   // -> Appearing
        return Window;
    }

    static void RealizeShell(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c) c.GetOrCreateContent();
    }

    public void Attach(Element e)
    {
        if (e.Handler != null) return;
        if (UseRegisteredHandlers) { e.ToHandler(Context); return; }
        IElementHandler h = e switch { Microsoft.Maui.Controls.Window => new StubWindowHandler(), Page => new StubPageHandler(), _ => throw new NotSupportedException(e.GetType().Name) };
        h.SetMauiContext(Context);
        e.Handler = h;   // Element.Handler setter calls h.SetVirtualView(e); VisualElement -> IsPlatformEnabled = true
    }
}