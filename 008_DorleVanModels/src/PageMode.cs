/*
 * Pairs single or double pages with JPG or PDF; SingleJpg is the zero default.
 */
namespace DorleVan.Models {
    public enum PageMode {
        SingleJpg,
        DoubleJpg,
        SinglePdf,
        DoublePdf
    }
}
