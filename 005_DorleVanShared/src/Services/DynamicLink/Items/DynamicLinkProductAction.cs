/*
 * Immutable dynamic link action holding one profile identifier, which is set once by its
 * constructor.
 */
namespace DorleVan.Shared.Services.DynamicLink.Items
{
    public sealed class DynamicLinkProductAction : IDynamicLinkAction
    {
        public long ProfileId { get; }

        public DynamicLinkProductAction(long profileId)
        {
            ProfileId = profileId;
        }
    }
}
