/*
 * Marks a property as a setting and carries its default value, its platform and whether CopyFrom
 * may copy it. Several attributes may sit on one property; SettingsBase prefers the one for the
 * current platform. The type-based constructor turns text into a TimeSpan, a DateTime or a
 * List<string>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using Remoting;

namespace Seldevel.Settings
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true)]
	public class SettingAttribute : Attribute
	{
	    public SettingAttribute() { }
		public object DefaultValue;
		public ProductOS Platform;
		/// <summary>
		/// True unless a constructor or a named argument says otherwise.
		/// </summary>
		public bool CanCopy = true;
		public SettingAttribute(object defaultValue, ProductOS platform = ProductOS.NotSpecified, bool canCopy = true)
		{
			DefaultValue = defaultValue;
			Platform = platform;
			CanCopy = canCopy;
		}

		/// <summary>
		/// Forwards to the object overload; presentationOS becomes Platform and enabled becomes
		/// CanCopy.
		/// </summary>
		public SettingAttribute(string defaultValue, ProductOS presentationOS = ProductOS.NotSpecified, bool enabled = true) : this((object)defaultValue, presentationOS, enabled) { }

		public SettingAttribute(Type type, string defaultValue)
		{
			if (type == typeof (TimeSpan))
			{
				// Any TimeSpan text: "00:00:02.5" is two and a half seconds, "0:00:10:00.0"
				// (days first) ten minutes.
				DefaultValue = TimeSpan.Parse(defaultValue, CultureInfo.InvariantCulture);
			}
			else if (type == typeof (DateTime))
			{
				// The format has only a time part, for example "1:05:30.0", so DateTime fills in
				// the current date.
				DefaultValue = DateTime.ParseExact(defaultValue, "h':'mm':'ss'.'f", CultureInfo.InvariantCulture);
			}
			else if (type == typeof (List<string>))
			{
				// "a,b" becomes ["a","b"]; items are not trimmed, so "a, b" keeps the space in "
				// b".
				DefaultValue = new List<string>(defaultValue.Split(','));
			}
			else
			{
				DefaultValue = defaultValue;
			}
		}
	}
}
