using Newtonsoft.Json;

namespace DorleVan.Models.Users
{
	public sealed class UserContainer
	{
		/// <summary>
		/// Newtonsoft fills User through this user parameter, since the property has no setter.
		/// </summary>
		public UserContainer( User user )
		{
			this.User = user;
		}

		[JsonProperty( "user" )]
		public User User { get; }
	}
}
