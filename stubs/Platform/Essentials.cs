// Stand-in of the phone's platform (stubs/Platform): runs the app headless; see README.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
namespace FacebookLivePrinter.Platform;

public sealed class JsonPreferences(string file) : IPreferences
{
    /// <summary>
    /// Unlike MAUI's Preferences, which stores only a fixed set of simple types and throws for
    /// others, this stub keeps any value System.Text.Json can serialize, all in the one JSON file
    /// keyed by shared name.
    /// </summary>
    readonly Dictionary<string, Dictionary<string, JsonElement>> _d =
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(file))! : new();
    Dictionary<string, JsonElement> S(string? n) => _d.TryGetValue(n ?? "", out var s) ? s : _d[n ?? ""] = new();
    void Save() { lock (_d) File.WriteAllText(file, JsonSerializer.Serialize(_d)); }
    public bool ContainsKey(string key, string? sharedName = null) => S(sharedName).ContainsKey(key);
    public void Remove(string key, string? sharedName = null) { S(sharedName).Remove(key); Save(); }
    public void Clear(string? sharedName = null) { S(sharedName).Clear(); Save(); }
    public void Set<T>(string key, T value, string? sharedName = null)
    { if (value is null) S(sharedName).Remove(key); else S(sharedName)[key] = JsonSerializer.SerializeToElement(value); Save(); }
    public T Get<T>(string key, T defaultValue, string? sharedName = null)
        => S(sharedName).TryGetValue(key, out var v) ? v.Deserialize<T>()! : defaultValue;
}

public sealed class DirFileSystem(string root) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
    /// <summary>
    /// Package files are read from the program's base directory here, not from the app package as
    /// on a phone.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string f) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, f)));
    public Task<bool> AppPackageFileExistsAsync(string f) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, f)));
}

public sealed class FakeAppInfo : IAppInfo
{
    public string PackageName => "com.nornetro.fbliveprinter"; public string Name => "Facebook Live Printer";
    public string VersionString => "1.0.0"; public Version Version => new(1, 0, 0); public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light; public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight; public void ShowSettingsUI() { }
}
public sealed class FakeDeviceInfo : IDeviceInfo
{
    public string Model => "Headless"; public string Manufacturer => "Host"; public string Name => "host";
    public string VersionString => "14"; public Version Version => new(14, 0); public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone; public DeviceType DeviceType => DeviceType.Virtual;
}
/// <summary>
/// The network always reports Wi-Fi with internet access, and ConnectivityChanged never fires
/// because added handlers are dropped.
/// </summary>
public sealed class FakeConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}
public sealed class FakeDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    /// <summary>
    /// The screen is fixed at 1080 by 2340 in portrait at density 3, and KeepScreenOn is only
    /// stored and changes nothing.
    /// </summary>
    public DisplayInfo MainDisplayInfo => new(1080, 2340, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

// Clipboard, share, browser, launcher, phone, e-mail and the file picker: each records what it was asked.
public sealed class Recorder(ScriptedUser user) : IClipboard, IShare, IBrowser, ILauncher, IPhoneDialer, IEmail, IFilePicker
{
    string? _clip;
    void Log(string s) => user.Print(s);
    public bool HasText => _clip != null;
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public Task SetTextAsync(string? t) { _clip = t; Log($"clipboard <- {t}"); ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
    public Task<string?> GetTextAsync() => Task.FromResult(_clip);
    public Task RequestAsync(ShareTextRequest r) { Log($"share text: {r.Text}"); return Task.CompletedTask; }
    public Task RequestAsync(ShareFileRequest r) { Log($"share file: {r.File?.FullPath}"); return Task.CompletedTask; }
    public Task RequestAsync(ShareMultipleFilesRequest r) { Log($"share {r.Files?.Count} files"); return Task.CompletedTask; }
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions o) { Log($"browser: {uri}"); return Task.FromResult(true); }
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Log($"launcher: {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest r) { Log($"launcher file: {r.File?.FullPath}"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public bool IsSupported => true;
    public void Open(string number) => Log($"phone: {number}");
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage? m) { Log($"email: {string.Join(",", m?.To ?? [])} {m?.Subject}"); return Task.CompletedTask; }
    public Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        var path = user.FilePicks.TryDequeue(out var p) ? p : null;
        Log($"file picker -> {path}");
        return Task.FromResult(path is null ? null : new FileResult(path));
    }
    /// <summary>
    /// All queued picks are returned and left in the queue, where the real picker asks the user
    /// each time.
    /// </summary>
    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null)
        => Task.FromResult<IEnumerable<FileResult>?>(user.FilePicks.Select(p => new FileResult(p)).ToList());
}

// The static facades' setters are internal: reflection.
public static class EssentialsInstaller
{
    static void Set(Type facade, string setter, object impl) =>
        facade.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [impl]);

    public static void InstallAll(string root, ScriptedUser user)
    {
        var rec = new Recorder(user);
        Set(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(root, "prefs.json")));
        Set(typeof(FileSystem), "SetCurrent", new DirFileSystem(root));
        Set(typeof(AppInfo), "SetCurrent", new FakeAppInfo());
        Set(typeof(DeviceInfo), "SetCurrent", new FakeDeviceInfo());
        Set(typeof(DeviceDisplay), "SetCurrent", new FakeDeviceDisplay());
        Set(typeof(Connectivity), "SetCurrent", new FakeConnectivity());
        Set(typeof(Clipboard), "SetDefault", rec);
        Set(typeof(Share), "SetDefault", rec);
        Set(typeof(Browser), "SetDefault", rec);
        Set(typeof(Launcher), "SetDefault", rec);
        Set(typeof(PhoneDialer), "SetDefault", rec);
        Set(typeof(Email), "SetDefault", rec);
        Set(typeof(FilePicker), "SetDefault", rec);
    }
}
