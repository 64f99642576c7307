/*
 * Carries the format string and prefix that ToStringData applies to a property's value.
 */
using System;

namespace Evdaren.Data.Software.Attributes
{
	public class FormatAttribute : Attribute
	{
		public FormatAttribute(string format, string prefix = "")
		{
			Format = format;
			Prefix = prefix;
		}
		public string Format { get; }
		public string Prefix { get; }
	}
}
