/*
 * Models a subscription offer that Realm stores under its Id and that is read from JSON, with
 * CategoryIds kept as a Realm list. Scalar properties are set through the constructor, JSON or
 * Realm. CreateCopy rebuilds an instance from them, with its own copy of the category list.
 * Equality compares every value including the category ids, while hashing leaves the list out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Models.Subscriptions
{
    [Preserve(AllMembers = true)]
    public class SubscriptionType : RealmObject, ICanBeCopied<SubscriptionType>
	{
        [Preserve]
        public SubscriptionType() { }
        
        public SubscriptionType(
            long id = 0,
            long profileId = 0,
            int position = 0,
            string title = null,
            string iapProductId = null,
            string durationUnit = null,
            int durationAmount = 0,
            string price = null,
            string currency = null,
            IList<long> categoryIds = null
        )
        {
            Id = id;
            ProfileId = profileId;
            Position = position;
            Title = title;
            IapProductId = iapProductId;
            DurationUnit = durationUnit;
            DurationAmount = durationAmount;
            Price = price;
            Currency = currency;
            _categoryIds = categoryIds;
        }

        [PrimaryKey]
        [JsonProperty("id")]
        [DoNotNotify]
        public long Id { get; private set; }
        
        [JsonProperty("profile_id")]
        [DoNotNotify]
        public long ProfileId { get; private set; }
        
        [JsonProperty("position")]
        [DoNotNotify]
        public int Position { get; private set; }
        
        [JsonProperty("title")]
        [DoNotNotify]
        public string Title { get; private set; }
        
        [JsonProperty("duration_unit")]
        [DoNotNotify]
        public string DurationUnit { get; private set; }

        [JsonProperty("duration_amount")]
        [DoNotNotify]
        public int DurationAmount { get; private set; }
        
        [JsonProperty("price")]
        [DoNotNotify]
        public string Price { get; private set; }
        
        [JsonProperty("currency")]
        [DoNotNotify]
        public string Currency { get; private set; }
        
        /// <summary>
        /// Mapped from the google_product_id key. ToString and PurchasedSubscription.IapProductId
        /// both read it.
        /// </summary>
        [JsonProperty("google_product_id")]
        [DoNotNotify]
        public string IapProductId { get; private set; }

        /// <summary>
        /// Caches the list. The constructor sets it directly; otherwise it is filled on first read
        /// from the Realm-backed list through the inherited GetListValue.
        /// </summary>
        IList<long> _categoryIds;
        [JsonProperty("category_ids")]
        public IList<long> CategoryIds => _categoryIds ?? (_categoryIds = GetListValue<long>(nameof(CategoryIds)));

        /// <summary>
        /// The category ids go into a new List, so the copy does not share its list with the
        /// source.
        /// </summary>
        public SubscriptionType CreateCopy()
        {
            return new SubscriptionType(
                Id,
                ProfileId,
                Position,
                Title,
                IapProductId,
                DurationUnit,
                DurationAmount,
                Price,
                Currency,
                new List<long>(CategoryIds)
            );
        }

        public override string ToString()
        {
            // Produces text such as [SubscriptionType: Id=3, Title=Gold, IapProductId=gold_m].
            return $"[{nameof(SubscriptionType)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(IapProductId)}={IapProductId}]";
        }

		public override int GetHashCode()
		{
            // Currency and IapProductId are grouped in a nested tuple, the same grouping Equals
            // uses. CategoryIds is left out here. Equal objects still get equal hashes, because
            // Equals checks every value hashed here and more.
            return (Id, ProfileId, Position, Title, Price, DurationUnit, DurationAmount, (Currency, IapProductId)).GetHashCode();
		}

		public override bool Equals(object obj)
		{
            if (obj is SubscriptionType s)
            {
                return (Id, ProfileId, Position, Title, Price, DurationUnit, DurationAmount, (Currency, IapProductId)).Equals((s.Id, s.ProfileId, s.Position, s.Title, s.Price, s.DurationUnit, s.DurationAmount, (s.Currency, s.IapProductId)))
                    && CategoryIds.SequenceEqualSafe(s.CategoryIds);
            }

            return false;
		}
    }
}
