using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace Example
{
	/// <summary>
	/// The part of a web application's host that the provider relies on: its members and the
	/// signed-in user.
	/// </summary>
	public static class Host
	{
		/// <summary>
		/// Creates the membership table when missing and the member when missing, as the host's
		/// sign-up would.
		/// </summary>
		/// <param name="userName">The name of the member.</param>
		public static void SignUp(string userName)
		{
			Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Users.sql")));

			if (Membership.GetUser(userName) == null)
			{
				Membership.CreateUser(userName, "example-password", userName + "@example.com");
			}
		}

		/// <summary>
		/// Runs SQL on the database of the "Personalization" connection string.
		/// </summary>
		/// <param name="sql">The SQL to run.</param>
		/// <returns>The first column of the first row that the SQL gives, or null.</returns>
		public static object Sql(string sql)
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Personalization"];
			using (DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
			{
				connection.ConnectionString = settings.ConnectionString;
				connection.Open();
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					return command.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Makes the member the authenticated user of the current request.
		/// </summary>
		/// <param name="userName">The name of the member.</param>
		public static void SignIn(string userName)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
			HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
		}
	}
}
