using System.ComponentModel;
using System.Globalization;
using FacebookLivePrinter.Resources.Languages;

namespace FacebookLivePrinter.Services
{
    /// <summary>
    /// The app's texts by key, in the current language; bindings to "[Key]" refresh when the
    /// language changes.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Instance { get; } = new();

        private LocalizationResourceManager() { }

        public object this[string key] => NgonNgu.ResourceManager.GetString(key, NgonNgu.Culture) ?? key;

        public void SetCulture(CultureInfo culture)
        {
            NgonNgu.Culture = culture;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>Exceptions that no handler caught, from any thread.</summary>
    public static class MauiExceptions
    {
        public static event UnhandledExceptionEventHandler? UnhandledException;

        static MauiExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => UnhandledException?.Invoke(sender, args);
            TaskScheduler.UnobservedTaskException += (sender, args) =>
                UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(args.Exception, false));
        }
    }

    /// <summary>
    /// Keeps the app alive in the background while a livestream is followed (a phone lets an app
    /// that plays audio run on). The audio itself is the device's; here only the state is kept.
    /// </summary>
    public static class BackgroundAudioManager
    {
        public static bool DangChay { get; private set; }

        public static Task StartIfNeeded()
        {
            DangChay = App.lstLanLivestream?.Any(x => x.DangChon && x.KetThucLuc == null) == true;
            return Task.CompletedTask;
        }

        public static void StopIfRunning() => DangChay = false;
    }
}
