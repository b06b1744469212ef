// Stand-in for FFImageLoading.Svg's SvgDataResolver: carries the size to draw an SVG at; there is no SVG rasterizer here, so the SVG data passes on unchanged.
using FFImageLoading.Work;

namespace FFImageLoading.Svg.Platform {
    public class SvgDataResolver<T> : IDataResolver {
        public SvgDataResolver(IImageService imageService, int vectorWidth, int vectorHeight, bool useDipUnits = false) {
            ImageService = imageService;
            VectorWidth = vectorWidth;
            VectorHeight = vectorHeight;
            UseDipUnits = useDipUnits;
        }

        public IImageService ImageService { get; }
        /// <summary>
        /// 0 keeps the SVG's own proportion for that side.
        /// </summary>
        public int VectorWidth { get; }
        public int VectorHeight { get; }
        public bool UseDipUnits { get; }

        public Task<Stream> ResolveAsync(Stream data, TaskParameter parameters, CancellationToken cancellationToken) => Task.FromResult(data);
    }
}
