/*
 * Realm-stored user record, keyed by ProfileId and read from JSON with snake_case names. Password
 * takes part in JSON but is not stored in Realm. Subscription data arrives under "_embedded" and
 * is linked as a separate UserEmbedded object that shares the user's ProfileId as its key. The
 * nested RealmHelper writes each property into Realm when an unmanaged User is added.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using System;
using DorleVan.Models.Subscriptions;
using static DorleVan.Utility.OverflowSafeArithmetics;

namespace DorleVan.Models.Users
{
	[Preserve( AllMembers = true )]
	public sealed class User : RealmObject, ICanBeCopied<User>
	{
		[Preserve]
		public User()
		{}

		public User(string email = null, string password = null, string publicId = null, string authToken = null, bool isAnonymous = false, long profileId = default)
		{
			this.Email = email;
			this.Password = password;
			this.PublicId = publicId;
			this.AuthToken = authToken;
			this.IsAnonymous = isAnonymous;
			this.ProfileId = profileId;
		}

		/// <summary>
		/// Password is left out, so users differing only in password share a hash and compare
		/// equal.
		/// </summary>
		public override int GetHashCode()  => ( this.ProfileId, this.PublicId, this.Email, this.AuthToken, this.IsAnonymous, this.Embedded ).GetHashCode();

		public override bool Equals( object obj ) =>  obj is User other && ( this.ProfileId, this.PublicId, this.Email, this.AuthToken, this.IsAnonymous, this.Embedded ).Equals( ( other.ProfileId, other.PublicId, other.Email, other.AuthToken, other.IsAnonymous, other.Embedded ) );

		/// <summary>
		/// Embedded is not copied, so the copy is unequal to a source whose Embedded is set.
		/// </summary>
		public User CreateCopy() => new User(Email, Password, PublicId, AuthToken, IsAnonymous, ProfileId);

		[PrimaryKey]
		[JsonProperty( "profile_id" )]
		public long ProfileId { get; private set; }

		[JsonProperty( "public_id" )]
		public string PublicId { get; private set; }

		[JsonProperty( "email" )]
		public string Email { get; private set; }

		/// <summary>
		/// Kept only for JSON; Realm does not store this property.
		/// </summary>
		[Ignored]
		[JsonProperty( "password" )]
		public string Password { get; private set; }

		[JsonProperty( "auth_token" )]
		public string AuthToken { get; private set; }

		[JsonProperty( "anonymous" )]
		public bool IsAnonymous { get; private set; }

		[JsonProperty( "_embedded" )]
		private UserEmbedded Embedded
		{
			get => this.Embedded_;
			set
			{
				// A null value keeps the current embedded object. The Id is taken from ProfileId
				// at this moment, so ProfileId must already hold the right value; otherwise Id
				// keeps the default 0.
				if ( value is not null )
				{
					this.Embedded_ = value;
					this.Embedded_.Id = this.ProfileId;
				}
			}
		}

		/// <summary>
		/// Realm persists this backing property; DoNotNotify keeps it out of PropertyChanged
		/// notifications.
		/// </summary>
		[DoNotNotify]
		private UserEmbedded Embedded_
		{
			get;
			set;
		}

		private sealed class RealmHelper : Realms.Weaving.IRealmObjectHelper
		{
			public IRealmObjectBase CreateInstance()
			{
				return new User();
			}

			public ManagedAccessor CreateAccessor()
			{
				return null;
			}

			[Preserve]
			public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
			{
				var managedInstance = (User)instance;
				// With skipDefaults, null strings and false are not written; assigning a property
				// to itself writes its current value.
				if (!skipDefaults || managedInstance.PublicId != null)
				{
					managedInstance.PublicId = managedInstance.PublicId;
				}
				if (!skipDefaults || managedInstance.Email != null)
				{
					managedInstance.Email = managedInstance.Email;
				}
				if (!skipDefaults || managedInstance.AuthToken != null)
				{
					managedInstance.AuthToken = managedInstance.AuthToken;
				}
				if (!skipDefaults || managedInstance.IsAnonymous != false)
				{
					managedInstance.IsAnonymous = managedInstance.IsAnonymous;
				}
				// The embedded object is added first, with the same update flag, so the link
				// assigned next points to an object already in the Realm.
				if (managedInstance.Embedded_ != null)
				{
					instance.Realm.Add(managedInstance.Embedded_, update);
				}
				managedInstance.Embedded_ = managedInstance.Embedded_;
			}

			[Preserve]
			public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out object value)
			{
				var managedInstance = (User)instance;
				value = managedInstance.ProfileId;
				return true;
			}
		}
	}
}
