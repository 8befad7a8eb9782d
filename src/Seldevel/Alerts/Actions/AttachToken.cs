/*
 * Plain data holder pairing a token string with a dictionary of named parameters.
 */
using System.Collections.Generic;

namespace Seldevel.Alerts.Actions
{
	public class AttachToken
	{
		public AttachToken() { }

		public string Token { get; set; }
		public Dictionary<string, object> Params { get; set; }
	}
}
