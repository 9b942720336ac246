// Stand-in for FFImageLoading.Maui (not served by NuGet here): a cached image view and the image
// service's disk cache, kept in a folder under the temp directory, keyed by the MD5 of the address.
using System.Security.Cryptography;
using System.Text;

namespace FFImageLoading.Maui
{
    /// <summary>
    /// A plain Image here: unlike FFImageLoading, which shows the placeholders and raises Error
    /// while loading, the stub never shows either placeholder and raises Error only through
    /// RaiseError.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public ImageSource? ErrorPlaceholder { get => (ImageSource?)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public ImageSource? LoadingPlaceholder { get => (ImageSource?)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }

        public event EventHandler<CachedImageEvents.ErrorEventArgs>? Error;

        /// <summary>Reports a failed load, as the image loader does.</summary>
        public void RaiseError(Exception exception) => Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(exception));
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs(Exception exception) : EventArgs
        {
            public Exception Exception { get; } = exception;
        }
    }
}

namespace FFImageLoading.Cache
{
    [Flags]
    public enum CacheType { Memory = 1, Disk = 2, All = 3 }

    public class DiskCache(string folder)
    {
        public string Folder { get; } = folder;
        public Task<string?> GetFilePathAsync(string key)
        {
            var path = Path.Combine(Folder, key);
            return Task.FromResult(File.Exists(path) ? path : null);
        }
    }
}

namespace FFImageLoading
{
    using FFImageLoading.Cache;

    public class Md5Helper
    {
        public string MD5(string input) => Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(input ?? "")));
    }

    public class ImageService
    {
        public static ImageService Instance { get; } = new();
        public Md5Helper Md5Helper { get; } = new();
        public DiskCache DiskCache { get; } = new(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ffimage-cache")).FullName);

        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType)
        {
            // Only the disk file is removed, because the stub keeps no memory cache for the Memory
            // flag to clear.
            if (cacheType.HasFlag(CacheType.Disk)) File.Delete(Path.Combine(DiskCache.Folder, key));
            return Task.CompletedTask;
        }
    }
}
