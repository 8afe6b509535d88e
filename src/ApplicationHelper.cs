using System.Collections.Specialized;
using System.Web.Hosting;

namespace Telerik
{
	/// <summary>
	/// Reads the application name that a provider stores its data under.
	/// </summary>
	public static class ApplicationHelper
	{
		/// <summary>
		/// Gets the configured applicationName; without one, the web application's virtual path,
		/// or "/" outside a web application, as ASP.NET's own providers take.
		/// </summary>
		/// <param name="config">The provider's configuration.</param>
		/// <returns>The name of the application.</returns>
		public static string GetApplication(NameValueCollection config)
		{
			string applicationName = config["applicationName"];
			if (string.IsNullOrEmpty(applicationName))
			{
				applicationName = HostingEnvironment.ApplicationVirtualPath;
			}

			return string.IsNullOrEmpty(applicationName) ? "/" : applicationName;
		}
	}
}
