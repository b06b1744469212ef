/*
 * PromotionsContainer is a Realm-persisted container for one profile's promotion banners, filled
 * from JSON. The items sit inside the private "_embedded" object and are reached through
 * PromotionItems. CreateCopy copies all six values and deep-copies the embedded part. Equality and
 * hashing compare only the profile, the embedded object and the interval.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Promotions
{
	[Preserve(AllMembers = true)]
	public sealed class PromotionsContainer : RealmObject, ICanBeCopied<PromotionsContainer>
	{
		[Preserve]
		[DoNotNotify]
		[JsonProperty("profile_id")]
		public long ProfileId { get; private set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("_embedded")]
		private PromotionEmbedded Embedded { get; set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("scrolling_interval")]
		public int SwipeInterval { get; private set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("banner_ratio_portrait")]
		public float BannerRatioPortrait { get; private set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("banner_ratio_landscape")]
		public float BannerRatioLandscape { get; private set; }

		[Preserve]
		[DoNotNotify]
		[JsonProperty("banner_ratio_phone")]
		public float BannerRatioPhone { get; private set; }

		/// <summary>
		/// This is null when no "_embedded" object was read.
		/// </summary>
		public IList<PromotionItem> PromotionItems => Embedded?.PromotionItems;

		[Preserve]
		public PromotionsContainer() { }

		/// <summary>
		/// The banner ratios are not parameters here, so they stay at 0 with this constructor.
		/// </summary>
		public PromotionsContainer(long profileId = 0, PromotionEmbedded embedded = null, int swipeInterval = 10000)
		{
			ProfileId = profileId;
			Embedded = embedded;
			SwipeInterval = swipeInterval;
		}

		public PromotionsContainer CreateCopy()
		{
			// Private setters can be used in this initializer because it runs inside the class.
			return new PromotionsContainer
			{
				ProfileId = ProfileId,
				Embedded = Embedded?.CreateCopy(),
				SwipeInterval = SwipeInterval,
				BannerRatioPortrait = BannerRatioPortrait,
				BannerRatioLandscape = BannerRatioLandscape,
				BannerRatioPhone = BannerRatioPhone
			};
		}
		
		/// <summary>
		/// The banner ratios are left out of both the hash and Equals. Embedded counts through its
		/// own Equals and GetHashCode.
		/// </summary>
		public override int GetHashCode() => (ProfileId, Embedded, SwipeInterval).GetHashCode();
		
		public override bool Equals(object obj) 
			=> obj is PromotionsContainer p && (ProfileId, Embedded, SwipeInterval).Equals((p.ProfileId, p.Embedded, p.SwipeInterval));
	
		/// <summary>
		/// ItemsCount prints empty when either Embedded or its list is null.
		/// </summary>
		public override string ToString() => $"[{nameof(PromotionsContainer)}: {nameof(ProfileId)}={ProfileId}, {nameof(SwipeInterval)}={SwipeInterval}, ItemsCount={Embedded?.PromotionItems?.Count}]";
	}
}
