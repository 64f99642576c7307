/*
 * Turns a software-info object into text through reflection. Each non-null property that carries a
 * FormatAttribute becomes one formatted entry. The object's own ToString is appended after those
 * entries.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using Evdaren.Data.Region;
using Evdaren.Data.Software.Attributes;

namespace Evdaren.Data.Software.Extensions
{
	public static class YoyoDumpSwInfoExtensions
	{
		#region PublicApi

		public static StringBuilder ToStringData(this IYoyoDumpSwInfo dumpSwInfo)
		{
			var strBuilder = new StringBuilder();

			// A null argument gives an empty builder instead of throwing.
			if (dumpSwInfo == null)
			{
				return strBuilder;
			}

			// Non-public instance properties are read too. Only those with a FormatAttribute
			// produce output further down.
			var properties = dumpSwInfo.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();

			foreach (var property in properties)
			{
				var val = property.GetValue(dumpSwInfo, null);

				if (val == null)
				{
					continue;
				}

				if (property.Name == nameof(YoyoDumpSwInfo.ExpectedRegionIDs))
				{
					// The ids are joined with a trailing comma, which is then cut. For {1,2,3},
					// "[1,2,3," becomes "[1,2,3]". For an empty array the text stays "[", because
					// its length is 1, and the result is "[]".
					var strRegionIds = dumpSwInfo.ExpectedRegionIDs.Aggregate("[", (current, id) => current + $"{id}," );
					val = (strRegionIds.Length > 1 ? strRegionIds.Remove(strRegionIds.Length - 1, 1) : strRegionIds) + "]";
				}

				var serializeAttribute = property.GetCustomAttribute(typeof(FormatAttribute)) as FormatAttribute;
				if (serializeAttribute != null)
				{
					// The format arguments are {0} the property name, {1} the prefix, {2} the
					// value and {3} a newline.
					strBuilder.AppendFormat(serializeAttribute.Format, property.Name, serializeAttribute.Prefix, val, System.Environment.NewLine);
				}
			}

			strBuilder.AppendLine(dumpSwInfo.ToString());
			return strBuilder;
		}

		#endregion
	}
}
