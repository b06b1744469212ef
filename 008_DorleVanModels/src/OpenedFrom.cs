/*
 * Groups three string constants naming kiosk, reader and article origins.
 */
namespace DorleVan.Models
{
    public static class OpenedFrom
    {
        public const string Kiosk = "kiosk";
        public const string Reader = "reader";
        public const string Article = "article";
    }
}
