// Stand-in for Microsoft.AppCenter (a crash and analytics reporting service, not rebuilt): errors are
// written to standard error and kept in memory.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string>? properties = null) { }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static readonly List<Exception?> Reported = new();

        public static void TrackError(Exception? exception, IDictionary<string, string>? properties = null)
        {
            lock (Reported) Reported.Add(exception);
            Console.Error.WriteLine("[crash report] " + exception?.GetType().Name + ": " + exception?.Message);
        }
    }
}
