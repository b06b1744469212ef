/*
 * Names the push payload key that carries a deep-link path.
 */
namespace DorleVan.Shared.Models
{
    public static class PushNotificationPayloadKeys
    {
        public static string DynamicLinkPath = "deeplink_path";
    }
}
