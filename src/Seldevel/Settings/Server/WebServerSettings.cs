/*
 * Web server settings: off by default, port 7464, authentication on by default, plus a username
 * and password with no default.
 */
using System.Linq;
using Seldevel.Common;

namespace Seldevel.Settings.Server
{
	public class WebServerSettings : SettingsBase
	{
		public WebServerSettings()
		{
		}

		#region Server

		[Setting(defaultValue: "false", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool ServerEnabled { get; set; }

		[Setting(defaultValue: "7464", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public int Port { get; set; }

		/// <summary>
		/// Secured from the HTTP to remote access
		/// </summary>
		[Setting(defaultValue: "true", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool Authenticate { get; set; }

		/// <summary>
		/// Username and Password are plain strings, and unlike the SMTP password this class does
		/// not rewrite them on serialization.
		/// </summary>
		[Setting]
		public string Username { get; set; }

		[Setting]
		public string Password { get; set; }

		#endregion
	}
}
