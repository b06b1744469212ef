// Stand-in for FFImageLoading's work types: a load task's source and options, transformations and data resolvers.
namespace FFImageLoading.Work {
    public class TaskParameter {
        internal enum SourceKind { Url, Stream, CompiledResource }

        readonly ImageService service;

        internal TaskParameter(ImageService service, SourceKind kind, string path, Func<CancellationToken, Task<Stream>> streamFactory) {
            this.service = service;
            Kind = kind;
            Path = path;
            StreamFactory = streamFactory;
        }

        internal SourceKind Kind { get; }
        /// <summary>
        /// The URL or resource name; null for a stream source.
        /// </summary>
        public string Path { get; }
        internal Func<CancellationToken, Task<Stream>> StreamFactory { get; }
        public IDataResolver CustomDataResolver { get; private set; }
        public int RetryCount { get; private set; }
        public int RetryDelay { get; private set; } = 250;

        public TaskParameter WithCustomDataResolver(IDataResolver resolver) {
            CustomDataResolver = resolver;
            return this;
        }

        public TaskParameter Retry(int retryCount, int millisecondDelay) {
            RetryCount = retryCount;
            RetryDelay = millisecondDelay;
            return this;
        }

        /// <summary>
        /// The task's image data, loaded by its ImageService; platform code decodes it into a view.
        /// </summary>
        public Task<Stream> LoadStreamAsync(CancellationToken cancellationToken = default) => service.LoadStreamAsync(this, cancellationToken);
    }

    public interface ITransformation {
        string Key { get; }
    }

    public interface IDataResolver {
        Task<Stream> ResolveAsync(Stream data, TaskParameter parameters, CancellationToken cancellationToken);
    }
}
