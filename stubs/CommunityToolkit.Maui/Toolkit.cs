// Stand-in for CommunityToolkit.Maui (not served by NuGet here): toasts, popups shown as modal pages,
// the status bar behavior and the file saver, with the members the app calls and nothing more.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Registers nothing and returns the builder as is, while the real toolkit's method
        /// registers its handlers and services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }

    /// <summary>Where toasts and popups are reported; the platform stand-in subscribes to it.</summary>
    public static class ToolkitLog
    {
        public static event Action<string>? Shown;
        internal static void Write(string line) { if (Shown is null) Console.WriteLine(line); else Shown(line); }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        string Text { get; }
        ToastDuration Duration { get; }
        Task Show(CancellationToken token = default);
    }

    public interface IPopupResult
    {
        bool WasDismissedByTappingOutsideOfPopup { get; }
    }

    public interface IPopupResult<out T> : IPopupResult
    {
        T? Result { get; }
    }

    public interface IPopupOptions { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    using System.Collections.ObjectModel;
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new(items);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public sealed class Toast : IToast
    {
        public string Text { get; private init; } = "";
        public ToastDuration Duration { get; private init; }
        public double TextSize { get; private init; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            // Nothing appears on screen: the toast's text only goes to ToolkitLog, and the
            // duration, text size and token are ignored.
            ToolkitLog.Write("toast: " + Text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui
{
    public sealed class PopupOptions : IPopupOptions
    {
        public static PopupOptions Empty { get; } = new();
        public bool CanBeDismissedByTappingOutsideOfPopup { get; init; } = true;
    }

    public record PopupResult(bool WasDismissedByTappingOutsideOfPopup) : IPopupResult;
    public record PopupResult<T>(T? Result, bool WasDismissedByTappingOutsideOfPopup) : IPopupResult<T>;
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A popup: its content is shown in a modal page until CloseAsync is called.</summary>
    public class Popup : ContentView
    {
        internal TaskCompletionSource<object?>? Closing;
        internal ContentPage? Host;

        /// <summary>Closes the popup as a tap outside it would (what the user does to dismiss it).</summary>
        public Task DismissByTappingOutside() => Close(null, true);

        public virtual Task CloseAsync(CancellationToken token = default) => Close(null, false);

        internal async Task Close(object? result, bool outside)
        {
            var tcs = Closing;
            Closing = null;
            if (Host?.Navigation.ModalStack.Contains(Host) == true)
                await Host.Navigation.PopModalAsync(false);
            tcs?.TrySetResult(outside ? Outside : result);
        }

        internal static readonly object Outside = new();
    }

    public class Popup<T> : Popup
    {
        public virtual Task CloseAsync(T result, CancellationToken token = default) => Close(result, false);
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        static async Task<object?> Show(Page page, View view)
        {
            var popup = view as Popup ?? new Popup { Content = view };
            popup.Closing = new TaskCompletionSource<object?>();
            popup.Host = new ContentPage { Content = popup };
            ToolkitLog.Write("popup: " + view.GetType().Name);
            var closed = popup.Closing.Task;
            await page.Navigation.PushModalAsync(popup.Host, false);
            return await closed;
        }

        public static async Task<IPopupResult> ShowPopupAsync(this Page page, View view, IPopupOptions? options = null, CancellationToken token = default)
        {
            var r = await Show(page, view);
            return new PopupResult(ReferenceEquals(r, Popup.Outside));
        }

        public static async Task<IPopupResult<T>> ShowPopupAsync<T>(this Page page, View view, IPopupOptions? options = null, CancellationToken token = default)
        {
            var r = await Show(page, view);
            var outside = ReferenceEquals(r, Popup.Outside);
            return new PopupResult<T>(outside || r is null ? default : (T)r, outside);
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// Only stores the color; unlike the toolkit, the stub never changes the platform's status bar.
    /// </summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Black);
        public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken token = default);
    }

    public record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;
        public void EnsureSuccess() { if (Exception is not null) throw Exception; }
    }

    /// <summary>Saves into a folder the host chooses (the user's pick on a phone).</summary>
    public sealed class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; set; } = new FileSaver();
        public static string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "saved");

        /// <summary>
        /// No folder picker is shown, unlike the toolkit's FileSaver: the file goes straight into
        /// Folder, replacing any file of the same name.
        /// </summary>
        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken token = default)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                var path = Path.Combine(Folder, fileName);
                await using var file = File.Create(path);
                await stream.CopyToAsync(file, token);
                ToolkitLog.Write("file saved: " + path);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}
