// Stand-in for FFImageLoading's ImageService: starts load tasks and keeps downloaded image data in a memory cache; drawing into native views is the platform's part.
using System.Collections.Concurrent;
using System.Reflection;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading {
    /// <summary>
    /// Each Load method returns a TaskParameter tied to this service, and that task's
    /// LoadStreamAsync calls back here to read the data. A URL download that fails with
    /// HttpRequestException is tried again up to the task's RetryCount times. Downloaded data is
    /// stored under its URL, so later loads of that URL skip the network until
    /// InvalidateMemoryCache is called.
    /// </summary>
    public interface IImageService {
        Configuration Configuration { get; }
        void Initialize(Configuration configuration);
        void InvalidateMemoryCache();
        TaskParameter LoadUrl(string url);
        TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream);
        TaskParameter LoadCompiledResource(string resourceName);
    }

    public class ImageService : IImageService {
        static readonly Lazy<ImageService> instance = new(() => new ImageService());
        static readonly HttpClient defaultHttpClient = new();
        readonly ConcurrentDictionary<string, byte[]> memoryCache = new();

        public static IImageService Instance => instance.Value;

        public Configuration Configuration { get; private set; } = new();

        public void Initialize(Configuration configuration) {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void InvalidateMemoryCache() => memoryCache.Clear();

        public TaskParameter LoadUrl(string url) => new(this, TaskParameter.SourceKind.Url, url, null);
        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream) => new(this, TaskParameter.SourceKind.Stream, null, stream);
        public TaskParameter LoadCompiledResource(string resourceName) => new(this, TaskParameter.SourceKind.CompiledResource, resourceName, null);

        /// <summary>
        /// Reads the task's data: a URL through the configured HttpClient (cached in memory,
        /// retried as the task says), a stream from its factory, a compiled resource from the
        /// loaded assemblies' embedded resources or the application folder. The custom data
        /// resolver, when set, then gets the data.
        /// </summary>
        internal async Task<Stream> LoadStreamAsync(TaskParameter task, CancellationToken cancellationToken) {
            Stream data = task.Kind switch {
                TaskParameter.SourceKind.Url => new MemoryStream(await DownloadAsync(task, cancellationToken), false),
                TaskParameter.SourceKind.Stream => await task.StreamFactory(cancellationToken),
                _ => OpenCompiledResource(task.Path)
            };
            return task.CustomDataResolver == null ? data : await task.CustomDataResolver.ResolveAsync(data, task, cancellationToken);
        }

        async Task<byte[]> DownloadAsync(TaskParameter task, CancellationToken cancellationToken) {
            if(memoryCache.TryGetValue(task.Path, out var cached))
                return cached;
            for(var attempt = 0; ; attempt++) {
                try {
                    var data = await (Configuration.HttpClient ?? defaultHttpClient).GetByteArrayAsync(task.Path, cancellationToken);
                    memoryCache[task.Path] = data;
                    return data;
                } catch(HttpRequestException) when(attempt < task.RetryCount) {
                    await Task.Delay(task.RetryDelay, cancellationToken);
                }
            }
        }

        static Stream OpenCompiledResource(string name) {
            foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic)) {
                var resource = assembly.GetManifestResourceNames()
                    .FirstOrDefault(x => x == name || x.EndsWith("." + name, StringComparison.Ordinal));
                if(resource != null)
                    return assembly.GetManifestResourceStream(resource);
            }
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, name);
            return File.Exists(file) ? File.OpenRead(file) : throw new FileNotFoundException("Compiled resource not found.", name);
        }
    }
}
