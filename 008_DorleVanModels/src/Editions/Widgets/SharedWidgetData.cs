/*
 * SharedWidgetData is a Realm-stored, JSON-mapped triple of edition id, page id and page number.
 * Its setters are private, so outside of Realm and JSON population the values come from the
 * constructor or from CreateCopy. HasData, Equals and GetHashCode all depend on the same three
 * fields.
 */
using Newtonsoft.Json;
using Realms;

namespace DorleVan.Models.Editions.Widgets
{
	[Preserve(AllMembers = true)]
	public sealed class SharedWidgetData : RealmObject, ICanBeCopied<SharedWidgetData>
    {
		[Preserve]
		public SharedWidgetData()
		{
        }

		/// <summary>
		/// Every parameter defaults to 0. A call with no arguments binds to the parameterless
		/// constructor above, not to this one.
		/// </summary>
		public SharedWidgetData(long editionId = default(long), long pageId = default(long), int pageNumber = default(int))
		{
			EditionId = editionId;
			PageId = pageId;
			PageNumber = pageNumber;
        }

		[JsonProperty("edition_id")]
		public long EditionId { get; private set; }

		[JsonProperty("page_id")]
		public long PageId { get; private set; }

		[JsonProperty("page_number")]
		public int PageNumber { get; private set; }

		/// <summary>
		/// True if any field is nonzero. For example, (0, 0, 0) gives false, and (0, 0, 3) gives
		/// true.
		/// </summary>
		[Ignored]
		public bool HasData => EditionId != 0 || PageId != 0 || PageNumber != 0;

		public SharedWidgetData CreateCopy() 
		{
			// The object initializer can set the private setters because it runs inside the class.
			return new SharedWidgetData{ EditionId = EditionId, PageId = PageId, PageNumber = PageNumber };
        }

		/// <summary>
		/// Starts from 17 and multiplies by 23 before adding each field's hash. It uses the same
		/// fields as Equals, so equal values hash alike.
		/// </summary>
		public override int GetHashCode()
			=> ((17 * 23 + EditionId.GetHashCode()) * 23 + PageId.GetHashCode()) * 23 + PageNumber.GetHashCode();
		
		public override bool Equals(object obj)
			=> obj is SharedWidgetData swd 
			   && EditionId == swd.EditionId 
			   && PageId == swd.PageId
			   && PageNumber == swd.PageNumber;
	}
}
