/*
 * Carries no data: HasData is always false, and CreateCopy returns a new empty instance.
 */
namespace DorleVan.Models.Editions.Widgets
{
	public sealed class PlatformWidgetData : ICanBeCopied<PlatformWidgetData>
    {
        public PlatformWidgetData()
		{
        }

		public bool HasData => false;

		public PlatformWidgetData CreateCopy() 
		{
			return new PlatformWidgetData();
		}
    }
}
