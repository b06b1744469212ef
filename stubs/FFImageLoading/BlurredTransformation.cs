// Stand-in for FFImageLoading.Transformations' BlurredTransformation: the blur radius an image is drawn with; the platform does the blurring.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations {
    public class BlurredTransformation : ITransformation {
        public BlurredTransformation() : this(20) {
        }

        public BlurredTransformation(double radius) {
            Radius = radius;
        }

        public double Radius { get; set; }
        public string Key => $"BlurredTransformation,radius={Radius}";
    }
}
