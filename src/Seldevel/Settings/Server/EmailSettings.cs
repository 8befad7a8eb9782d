/*
 * SMTP email settings whose password is stored transformed. OnSerializing swaps the plain password
 * for an enc:::: string, OnSerialized puts the plain value back, and DecryptSmtpPassword turns a
 * loaded enc:::: string into plain text again.
 */
using System.Runtime.Serialization;
using System.Text;
using System.Linq;
using Seldevel.Common;
using Utils;

namespace Seldevel.Settings.Server
{
	public class EmailSettings : SettingsBase
	{
		public EmailSettings()
		{
		}

		#region Email

		[Setting]
		public string ReturnAddress { get; set; }

		[Setting]
		public string SmtpServer { get; set; }

		[Setting(defaultValue: "25", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public int ServerPort { get; set; }

		[Setting(defaultValue: "false", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool UseSmtpAuth { get; set; }

		[Setting]
		public string SmtpServerUsername { get; set; }

		[Setting]
		public string SmtpServerPassword { get; set; }

		[Setting(defaultValue: "true", presentationOS: ProductOS.NotSpecified, enabled: true)]
		public bool UseStartTls { get; set; }

		const string ENCRYPTION_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
		const string PASS_ENCODED_PREFIX = "enc::::";
		private string _origSmptPass;
		public override void OnSerializing()
		{
			if (!string.IsNullOrWhiteSpace(SmtpServerPassword))
			{
				_origSmptPass = this.SmtpServerPassword;
				var buf = Encoding.UTF32.GetBytes(SmtpServerPassword);
				var encData = MethodScopeDirectoryTable.QuoteDirectory(FunctionInvokerDirectoryTable.DisposeAddin(buf, ENCRYPTION_PASSWORD));
				// The stored form is prefix, UTF-32 byte count, separator, then transformed data;
				// a 3-character password gives a count of 12, four bytes per character.
				this.SmtpServerPassword = string.Format(PASS_ENCODED_PREFIX + "{0}::::{1}", buf.Length, encData);
			}
		}
		public override void OnSerialized()
		{
			// Only a password that OnSerializing swapped out is restored, so a blank password
			// stays untouched.
			if (_origSmptPass != null)
			{
				this.SmtpServerPassword = this._origSmptPass;
				_origSmptPass = null;
			}
		}
		[OnDeserialized]
		internal void DecryptSmtpPassword(StreamingContext ctx)
		{
			if (!string.IsNullOrWhiteSpace(SmtpServerPassword))
			{
				if (SmtpServerPassword.StartsWith(PASS_ENCODED_PREFIX))
				{
					var noPrefix = this.SmtpServerPassword.Remove(0, PASS_ENCODED_PREFIX.Length);
					// Splitting into at most two parts keeps any :::: inside the data in the
					// second part; a missing count or separator makes int.Parse or the index
					// throw.
					var noPrefParts = noPrefix.Split(new string[] {"::::"}, 2, System.StringSplitOptions.None);
					var len = int.Parse(noPrefParts[0]);
					var encData = MethodScopeDirectoryTable.AllocateDirectory(noPrefParts[1]);
					// Take(len) keeps only the first len bytes, the original UTF-32 byte count.
					this.SmtpServerPassword = Encoding.UTF32.GetString(FunctionInvokerDirectoryTable.ViewOutline(encData, ENCRYPTION_PASSWORD).Take(len).ToArray());
				}
			}
		}

		#endregion
	}
}
