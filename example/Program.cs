/*
 * Runs the app without a screen, driven from the console. It creates the data folder, then starts
 * the MAUI app through Phone.Start with a scripted user whose dialog lines are echoed. Each time
 * the visible page changes, it prints that page's type name. It keeps running until standard input
 * ends or Phone.Quit is called.
 */
using FacebookLivePrinter;
using FacebookLivePrinter.Platform;

// The data of the app (its preferences and files) live beside its database, under the user's
// local application data.
var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FacebookLivePrinter");
Directory.CreateDirectory(dataFolder);

var ui = new UiLoop { OnError = ex => Console.WriteLine("[error] " + ex) };
ui.Run(async () =>
{
    var user = new ScriptedUser { Echo = line => Console.WriteLine("[dialog] " + line) };
    var window = Phone.Start(ui, MauiProgram.CreateMauiApp, dataFolder, user);
    string? trang = null;
    void InTrang()
    {
        // The top modal page takes precedence over the shell's current page, which takes
        // precedence over the window's root page.
        var page = window.Navigation.ModalStack.LastOrDefault() ?? (window.Page as Shell)?.CurrentPage ?? window.Page;
        var ten = page?.GetType().Name;
        // Only a change is printed, because trang holds the last name written.
        if (ten != trang) Console.WriteLine("[page] " + (trang = ten));
    }
    if (window.Page is Shell shell) shell.Navigated += (_, _) => InTrang();
    window.ModalPushed += (_, _) => InTrang();
    window.ModalPopped += (_, _) => InTrang();
    InTrang();
    var quit = new TaskCompletionSource();
    Phone.Quit = () => quit.TrySetResult();
    // Completes when standard input reaches its end (ReadLine gives null) or when Phone.Quit
    // completes the quit task, whichever comes first.
    var stdin = Task.WhenAny(Task.Run(() => { while (Console.In.ReadLine() != null) { } }), quit.Task);
    // Besides the navigation and modal events, the page is checked every 200 ms, so a change that
    // no hooked event reports still gets printed.
    while (!stdin.IsCompleted) { InTrang(); await Task.Delay(200); }
});
