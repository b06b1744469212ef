/*
 * Derives six tonal palettes and a color scheme from one seed color expressed in the HCT model.
 */
using Microsoft.Maui.Graphics;
using DevExpress.Maui.Core.Internal;

namespace DevExpress.Maui.Core {
    public class Theme {
        public Theme() : this(Microsoft.Maui.Graphics.Colors.White) { }
        public Theme(Color source) : this(new HCTColorModel(source)) { }
        public Theme(ThemeSeedColor source) : this(ThemeManager.GetSeedColor(source)) { }
        /// <summary>
        /// Only Primary keeps the seed's chroma; the other seed-based palettes reuse its hue at
        /// fixed chroma, Tertiary shifts hue by 60, and Error ignores the seed.
        /// </summary>
        internal Theme(HCTColorModel source) {
            var hue = source.Hue;
            var chroma = source.Chroma;
            Primary = new(hue, chroma);
            Secondary = new(hue, 16);
            Tertiary = new(hue + 60, 24);
            Neutral = new(hue, 4);
            NeutralVariant = new(hue, 8);
            Error = new(25, 84);
            // Built last because it receives this Theme, whose palettes must already be set.
            Scheme = new(this);
        }
        public TonalPalette Primary { get; init; }
        public TonalPalette Secondary { get; init; }
        public TonalPalette Tertiary { get; init; }
        public TonalPalette Neutral { get; init; }
        public TonalPalette NeutralVariant { get; init; }
        public TonalPalette Error { get; init; }
        public ThemeColorScheme Scheme { get; init; }
    }
}
