// Stand-in for Plugin.Firebase's cloud messaging (a push service, not rebuilt): the device token is a
// random identifier made once per process.
namespace Plugin.Firebase.CloudMessaging
{
    public interface IFirebaseCloudMessaging
    {
        Task CheckIfValidAsync();
        Task<string> GetTokenAsync();
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current { get; } = new LocalMessaging();

        sealed class LocalMessaging : IFirebaseCloudMessaging
        {
            readonly string token = Guid.NewGuid().ToString("N");
            public Task CheckIfValidAsync() => Task.CompletedTask;
            public Task<string> GetTokenAsync() => Task.FromResult(token);
        }
    }
}
