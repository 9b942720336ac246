using FacebookLivePrinter.Platform;
using FacebookLivePrinter.Servers;
using Xunit;

namespace FacebookLivePrinter.Tests;

/// <summary>
/// One app for the whole test run, started as example/ starts it: HOME is a fresh temporary folder
/// (the database lives under it), the server stand-ins run on 127.0.0.1 and the settings point the
/// app at them. The app lives on its own UI thread; tests run their steps there with OnUi.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public string Home { get; } = Directory.CreateTempSubdirectory("fblp-tests-").FullName;
    public string DataFolder => Path.Combine(Home, "app");
    public StandIns Servers { get; private set; }
    public ScriptedUser User { get; } = new();
    public Window Window { get; private set; }
    readonly UiLoop ui = new();
    public UiLoop Ui => ui;
    readonly TaskCompletionSource stop = new();
    public readonly List<Exception> UiErrors = new();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Directory.CreateDirectory(DataFolder);
        Directory.CreateDirectory(Path.Combine(Home, ".local", "share"));   // GetFolderPath answers "" for a folder that is not there
        Servers = await StandIns.StartAsync(0, 0, Path.Combine(Home, "servers"));
        var prefs = new JsonPreferences(Path.Combine(DataFolder, "prefs.json"));
        foreach (var (key, value) in Servers.Settings) prefs.Set(key, value);
        ui.OnError = ex => { lock (UiErrors) UiErrors.Add(ex); };
        var started = new TaskCompletionSource();
        new Thread(() => ui.Run(async () => { started.SetResult(); await stop.Task; })) { IsBackground = true }.Start();
        await started.Task;
        await StartApp();
    }

    /// <summary>Starts (or starts again) the app, as the phone does, and waits for its start to settle.</summary>
    public async Task StartApp()
    {
        Window = await OnUi(() => Task.FromResult(Phone.Start(ui, MauiProgram.CreateMauiApp, DataFolder, User)));
        await Until(() => App.lstDinhDangIn != null && App.dt?.LayTrangThaiDonHangMacDinh() != null
                          && Shell.Current?.CurrentPage is not FacebookLivePrinter.Pages.PageLoading);
    }

    /// <summary>Runs a step on the UI thread.</summary>
    public Task<T> OnUi<T>(Func<Task<T>> step)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        ui.Post(async _ => { try { tcs.SetResult(await step()); } catch (Exception ex) { tcs.SetException(ex); } }, null);
        return tcs.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public Task OnUi(Func<Task> step) => OnUi(async () => { await step(); return true; });
    public Task OnUi(Action step) => OnUi(() => { step(); return Task.CompletedTask; });

    /// <summary>Waits, checking on the UI thread, until the condition holds.</summary>
    public async Task Until(Func<bool> condition, int ms = 15000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!await OnUi(() => Task.FromResult(condition())))
        {
            if (sw.ElapsedMilliseconds > ms) throw new TimeoutException("condition not reached; log: " + string.Join(" / ", Log.TakeLast(8)));
            await Task.Delay(20);
        }
    }

    public string[] Log { get { lock (User.Log) return User.Log.ToArray(); } }

    /// <summary>The log lines written from now on.</summary>
    public Func<string[]> LogFromNow()
    {
        int start = Log.Length;
        return () => Log.Skip(start).ToArray();
    }

    /// <summary>Goes to the login page, as the app does when it has no sign-in.</summary>
    public async Task<Pages.PageDangNhap> LoginPage()
    {
        await OnUi(() => Shell.Current.GoToAsync("//DangNhap"));
        await Until(() => Shell.Current.CurrentPage is Pages.PageDangNhap);
        return await OnUi(() => Task.FromResult((Pages.PageDangNhap)Shell.Current.CurrentPage));
    }

    public Page CurrentPage => Window.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage;

    public static string Text(string key) => Models.mdlGlobals.DaNgonNgu[key].ToString();

    public async Task DisposeAsync()
    {
        stop.TrySetResult();
        await Servers.DisposeAsync();
    }
}

[CollectionDefinition("App")]
public sealed class AppCollection : ICollectionFixture<AppFixture> { }

public static class PageExtensions
{
    public static T Find<T>(this Element page, string name) where T : Element
    {
        try { if (page.FindByName<T>(name) is T found) return found; } catch (InvalidOperationException) { }   // not in a namescope
        return page.GetVisualTreeDescendants().OfType<T>().FirstOrDefault(e => e.StyleId == name)
            ?? throw new InvalidOperationException($"{name} not found on {page.GetType().Name}");
    }

    /// <summary>What the camera sees when held over a barcode: 24-bit RGB pixels.</summary>
    public static (byte[] rgb, int width, int height) Frame(ZXing.BarcodeFormat format, string text, int width, int height)
    {
        var pixels = new ZXing.BarcodeWriterPixelData { Format = format, Options = new ZXing.Common.EncodingOptions { Width = width, Height = height } }.Write(text);
        var rgb = new byte[pixels.Width * pixels.Height * 3];
        for (int i = 0; i < pixels.Width * pixels.Height; i++) { rgb[3 * i] = pixels.Pixels[4 * i + 2]; rgb[3 * i + 1] = pixels.Pixels[4 * i + 1]; rgb[3 * i + 2] = pixels.Pixels[4 * i]; }
        return (rgb, pixels.Width, pixels.Height);
    }

    /// <summary>Taps the view as a finger does: its tap gesture recognizer fires.</summary>
    public static void Tap(this View view)
    {
        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
        var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)!;
        send.Invoke(tap, send.GetParameters().Length == 1 ? [view] : [view, null]);
    }

    /// <summary>The private field of a page built in code.</summary>
    public static T Field<T>(this object page, string name)
    {
        for (var t = page.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public) is { } f)
                return (T)f.GetValue(page);
        throw new InvalidOperationException($"{name} not found on {page.GetType().Name}");
    }
}
