// Stand-in for FFImageLoading.Transformations' TintTransformation: the color an image is tinted with; the platform does the tinting.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations {
    public class TintTransformation : ITransformation {
        /// <summary>
        /// Channels from 0 to 255.
        /// </summary>
        public TintTransformation(int r, int g, int b, int a) {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }
        /// <summary>
        /// True paints every visible pixel in the tint color instead of blending with it.
        /// </summary>
        public bool EnableSolidColor { get; set; }
        public string Key => $"TintTransformation,R={R},G={G},B={B},A={A},solid={EnableSolidColor}";
    }
}
