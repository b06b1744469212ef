// Stand-in for FFImageLoading's Configuration: the settings ImageService reads.
namespace FFImageLoading.Config {
    public class Configuration {
        /// <summary>
        /// Read by the platform's decoder; the data loading here does not use it.
        /// </summary>
        public bool BitmapOptimizations { get; set; } = true;
        /// <summary>
        /// Null means a shared default client.
        /// </summary>
        public HttpClient HttpClient { get; set; }
    }
}
