/*
 * Product is a Realm-persisted model that Newtonsoft.Json fills from API JSON. ProductLinks
 * unpacks the nested "_links" HAL object, and only the resulting ConnectedProfileUrl string is
 * stored on the product. CreateCopy, Equals and GetHashCode all use the same nine values, so a
 * copy equals its source.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Products
{
	[Preserve(AllMembers = true)]
	public class Product : RealmObject, IRepositoryItem<long>, ICanBeCopied<Product>
	{
		[PrimaryKey]
		[DoNotNotify]
		[JsonProperty("id")]
		public long Id { get; set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("profile_id")]
		public long ProfileId { get; private set; }

		[DoNotNotify]
		[JsonProperty("parent_profile_id")]
		public long ParentProfileId { get; private set; }
		
		[DoNotNotify]
		[JsonProperty("position")]
		public int Position { get; private set; }

		[DoNotNotify]
		[JsonProperty("image")]
		public string ImageUrl { get; private set;	}

		[DoNotNotify]
		[JsonProperty("description")]
		public string Description { get; private set; }
		
		[DoNotNotify]
		[JsonProperty("background_color")]
		public string BackgroundColorHex { get; private set; }

		/// <summary>
		/// This property has no JsonProperty attribute and a private setter, so Newtonsoft writes
		/// it in ToJson but does not read it back in FromJson, and it stays false.
		/// </summary>
		[DoNotNotify]
		public bool IsPreview { get; private set; }

		/// <summary>
		/// With no name given, the JSON key is "ConnectedProfileUrl", so output from ToJson can
		/// still be read back by FromJson, since the Links property has no getter and is never
		/// written.
		/// </summary>
		[DoNotNotify]
		[JsonProperty]
		public string ConnectedProfileUrl { get; private set; }

		/// <summary>
		/// Realm skips this write-only property; setting it copies the link into
		/// ConnectedProfileUrl. A null value clears the URL to null, while a links object without
		/// "connected_profile" gives "".
		/// </summary>
		[Ignored]
		[JsonProperty("_links")]
		public ProductLinks Links { set => ConnectedProfileUrl = value?.ConnectedProfileUrl; }

		[Preserve]
		public Product() {}
		
		public Product(long id = 0, long profileId = 0, long parentProfileId = 0, int position = 0, 
			string imageUrl = null, string connectedProfileUrl = null, string description = null, 
			string backgroundColorHex = null, bool isPreview = false)
		{
			Id = id;
			ProfileId = profileId;
			ParentProfileId = parentProfileId;
			Position = position;
			ImageUrl = imageUrl;
			ConnectedProfileUrl = connectedProfileUrl;
			Description = description;
			BackgroundColorHex = backgroundColorHex;
			IsPreview = isPreview;
		}

		/// <summary>
		/// The copy is a new object built only from plain values, not tied to any Realm.
		/// </summary>
		public Product CreateCopy()
		{
			return new Product(Id, ProfileId, ParentProfileId, Position, ImageUrl, ConnectedProfileUrl, Description, BackgroundColorHex, IsPreview);	
		}
			
		/// <summary>
		/// The last two values are grouped in a nested tuple, and Equals uses the same grouping, so
		/// objects that are equal always give the same hash.
		/// </summary>
		public override int GetHashCode() => (Id, ProfileId, ParentProfileId, Position, ImageUrl, ConnectedProfileUrl, Description, (BackgroundColorHex, IsPreview)).GetHashCode();
		
		/// <summary>
		/// The tuple == compares each element with ==, so strings are compared by their text, and
		/// null equals only null.
		/// </summary>
		public override bool Equals(object obj) 
			=> obj is Product other
			   && (Id, ProfileId, ParentProfileId, Position, ImageUrl, ConnectedProfileUrl, Description, (BackgroundColorHex, IsPreview)) ==
			   (other.Id, other.ProfileId, other.ParentProfileId, other.Position, other.ImageUrl, other.ConnectedProfileUrl, other.Description, (other.BackgroundColorHex, other.IsPreview));
	
		/// <summary>
		/// Only the key and position fields are shown here, so two products that print the same can
		/// still differ in their other fields.
		/// </summary>
		public override string ToString() => $"[{nameof(Product)}: {nameof(Id)}={Id}, {nameof(ProfileId)}={ProfileId}, {nameof(ParentProfileId)}={ParentProfileId}, {nameof(Position)}={Position}]";

		public string ToJson() => JsonConvert.SerializeObject(this);
		public static Product FromJson(string json) => JsonConvert.DeserializeObject<Product>(json);
	}

	public class ProductLinks
	{
		/// <summary>
		/// Newtonsoft sets this private field from the JSON key.
		/// </summary>
		[JsonProperty("connected_profile")]
		private JsonHalLink _connectedProfileLink;
	
		public string ConnectedProfileUrl => _connectedProfileLink?.Href ?? "";
	}
}
