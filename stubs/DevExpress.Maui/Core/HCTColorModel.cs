// Stand-in for DevExpress.Maui.Core's HCTColorModel: hue and chroma of a color and the way back, computed in CIE LCh(ab) (tone = L*), with chroma reduced until the color fits sRGB.
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Core.Internal {
    public class HCTColorModel {
        const double Xn = 0.95047, Yn = 1.0, Zn = 1.08883, Delta = 6.0 / 29.0;

        public HCTColorModel(Color color) {
            double r = Linear(color.Red), g = Linear(color.Green), b = Linear(color.Blue);
            var x = 0.4124564 * r + 0.3575761 * g + 0.1804375 * b;
            var y = 0.2126729 * r + 0.7151522 * g + 0.0721750 * b;
            var z = 0.0193339 * r + 0.1191920 * g + 0.9503041 * b;
            double fx = F(x / Xn), fy = F(y / Yn), fz = F(z / Zn);
            var a = 500 * (fx - fy);
            var bb = 200 * (fy - fz);
            Tone = 116 * fy - 16;
            Chroma = Math.Sqrt(a * a + bb * bb);
            Hue = NormalizeHue(Math.Atan2(bb, a) * 180 / Math.PI);
        }

        public double Hue { get; }
        public double Chroma { get; }
        public double Tone { get; }

        /// <summary>
        /// The color of the given hue and tone with the given chroma, or with the largest chroma
        /// below it that sRGB can show. Tone 0 is black and 100 white.
        /// </summary>
        public static Color ToColor(double hue, double chroma, double tone) {
            if(tone <= 0)
                return Colors.Black;
            if(tone >= 100)
                return Colors.White;
            if(TryToRgb(hue, chroma, tone, out var rgb))
                return rgb;
            double low = 0, high = chroma;
            TryToRgb(hue, 0, tone, out var best);
            for(var i = 0; i < 24; i++) {
                var mid = (low + high) / 2;
                if(TryToRgb(hue, mid, tone, out var candidate)) {
                    low = mid;
                    best = candidate;
                } else {
                    high = mid;
                }
            }
            return best;
        }

        internal static double NormalizeHue(double hue) => (hue % 360 + 360) % 360;

        static bool TryToRgb(double hue, double chroma, double tone, out Color color) {
            var radians = hue * Math.PI / 180;
            var fy = (tone + 16) / 116;
            var fx = fy + chroma * Math.Cos(radians) / 500;
            var fz = fy - chroma * Math.Sin(radians) / 200;
            double x = Xn * FInverse(fx), y = Yn * FInverse(fy), z = Zn * FInverse(fz);
            var r = 3.2404542 * x - 1.5371385 * y - 0.4985314 * z;
            var g = -0.9692660 * x + 1.8760108 * y + 0.0415560 * z;
            var b = 0.0556434 * x - 0.2040259 * y + 1.0572252 * z;
            const double eps = 1e-4;
            var fits = r >= -eps && r <= 1 + eps && g >= -eps && g <= 1 + eps && b >= -eps && b <= 1 + eps;
            color = new Color((float)Gamma(r), (float)Gamma(g), (float)Gamma(b));
            return fits;
        }

        static double Linear(double c) => c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        static double Gamma(double c) {
            c = Math.Clamp(c, 0, 1);
            return c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
        }
        static double F(double t) => t > Delta * Delta * Delta ? Math.Cbrt(t) : t / (3 * Delta * Delta) + 4.0 / 29.0;
        static double FInverse(double t) => t > Delta ? t * t * t : 3 * Delta * Delta * (t - 4.0 / 29.0);
    }
}
