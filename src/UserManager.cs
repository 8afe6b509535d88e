using System.Web.Security;

namespace Telerik.Security
{
	/// <summary>
	/// A member of the site.
	/// </summary>
	public class User
	{
		public User(string userName)
		{
			UserName = userName;
		}

		public string UserName { get; private set; }
	}

	/// <summary>
	/// Finds the site's members through ASP.NET Membership, which the host configures.
	/// </summary>
	public class UserManager
	{
		private static readonly UserManager defaultManager = new UserManager();

		public static UserManager Default
		{
			get { return defaultManager; }
		}

		/// <summary>
		/// Gets the member with the specified name.
		/// </summary>
		/// <param name="userName">The name of the member.</param>
		/// <returns>The member, or null when there is no member of that name.</returns>
		public User GetUser(string userName)
		{
			MembershipUser member = Membership.GetUser(userName);
			return member == null ? null : new User(member.UserName);
		}
	}
}
