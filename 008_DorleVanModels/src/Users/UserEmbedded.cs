/*
 * Realm object holding a user's subscription lists, read from JSON as "google_subscriptions" and
 * "other_subscriptions". Its Id is set by User to that user's ProfileId. Each list is fetched from
 * the object's Realm storage on first access and then cached in a backing field. The nested
 * RealmHelper moves unmanaged list contents into the managed lists when the object is added to a
 * Realm.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using System.Collections.Generic;
using DorleVan.Models.Subscriptions;
using static DorleVan.Utility.OverflowSafeArithmetics;

namespace DorleVan.Models.Users
{
	[Preserve( AllMembers = true )]
	public sealed class UserEmbedded : RealmObject
	{
		[Preserve]
		public UserEmbedded()
		{}

		[PrimaryKey]
		[DoNotNotify]
		public long Id { get; internal set; }

		[JsonProperty( "google_subscriptions" )]
		private IList<PurchasedSubscription> IapPurchasedSubscriptions => this._IapPurchasedSubscriptions ?? (this._IapPurchasedSubscriptions = base.GetListValue<PurchasedSubscription>( nameof( IapPurchasedSubscriptions ) ));

		private IList<PurchasedSubscription> _IapPurchasedSubscriptions;

		[JsonProperty( "other_subscriptions" )]
		private IList<PurchasedSubscription> OtherPurchasedSubscriptions => this._OtherPurchasedSubscriptions ?? (this._OtherPurchasedSubscriptions = base.GetListValue<PurchasedSubscription>( nameof( OtherPurchasedSubscriptions ) ));

		private IList<PurchasedSubscription> _OtherPurchasedSubscriptions;

		public override int GetHashCode()
		{
			int hash = 17;

			hash = this.IapPurchasedSubscriptions == null ? hash : hash * 23 + this.IapPurchasedSubscriptions.GetHashCode();
			hash = this.OtherPurchasedSubscriptions == null ? hash : hash * 23 + this.OtherPurchasedSubscriptions.GetHashCode();

			return hash;
		}

		public override bool Equals( object obj )
		{
			// With two arguments Equals is the static object.Equals, which handles nulls and then
			// calls the first list's Equals.
			return obj is UserEmbedded other &&
				Equals( this.IapPurchasedSubscriptions, other.IapPurchasedSubscriptions ) &&
				Equals( this.OtherPurchasedSubscriptions, other.OtherPurchasedSubscriptions )
			;
		}

		private sealed class RealmHelper : Realms.Weaving.IRealmObjectHelper
		{
			public IRealmObjectBase CreateInstance()
			{
				return new UserEmbedded();
			}

			public ManagedAccessor CreateAccessor()
			{
				return null;
			}

			[Preserve]
			public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
			{
				var managedInstance = (UserEmbedded)instance;
				// The cached unmanaged list is saved and the cache is cleared. Reading the
				// property afterwards then fetches the managed list, which receives the saved
				// items. Without the clear, the getter would return the same unmanaged list.
				var managedIapPurchasedSubscriptions = managedInstance._IapPurchasedSubscriptions;
				managedInstance._IapPurchasedSubscriptions = null;
				(managedIapPurchasedSubscriptions).PopulateCollection(managedInstance.IapPurchasedSubscriptions, update, skipDefaults);
				var managedOtherPurchasedSubscriptions = managedInstance._OtherPurchasedSubscriptions;
				managedInstance._OtherPurchasedSubscriptions = null;
				(managedOtherPurchasedSubscriptions).PopulateCollection(managedInstance.OtherPurchasedSubscriptions, update, skipDefaults);
			}

			[Preserve]
			public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
			{
				var managedInstance = (UserEmbedded)instance;
				// The primary key is Id, the value copied from the owning user's ProfileId.
				value = managedInstance.Id;
				return true;
			}
		}
	}
}
