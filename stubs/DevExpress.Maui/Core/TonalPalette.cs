// Stand-in for DevExpress.Maui.Core's TonalPalette: the colors of one hue and chroma at tones 0 (black) to 100 (white).
using Microsoft.Maui.Graphics;
using DevExpress.Maui.Core.Internal;

namespace DevExpress.Maui.Core {
    public class TonalPalette {
        readonly Dictionary<int, Color> tones = new();

        public TonalPalette(double hue, double chroma) {
            Hue = HCTColorModel.NormalizeHue(hue);
            Chroma = chroma;
        }

        public double Hue { get; }
        public double Chroma { get; }

        public Color this[int tone] {
            get {
                lock(tones) {
                    if(!tones.TryGetValue(tone, out var color))
                        tones[tone] = color = HCTColorModel.ToColor(Hue, Chroma, tone);
                    return color;
                }
            }
        }
    }
}
