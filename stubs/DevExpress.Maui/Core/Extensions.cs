// Stand-in for DevExpress.Maui.Core's internal extensions: an element's ancestors and a color with another alpha.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Core.Internal {
    public static class ElementExtensions {
        /// <summary>
        /// The parent, its parent and so on, nearest first.
        /// </summary>
        public static IEnumerable<Element> GetParents(this Element element) {
            for(var parent = element?.Parent; parent != null; parent = parent.Parent)
                yield return parent;
        }
    }

    public static class ColorExtensions {
        /// <summary>
        /// Null stays null.
        /// </summary>
        public static Color OverrideAlpha(this Color color, double alpha) => color?.WithAlpha((float)alpha);
    }
}
