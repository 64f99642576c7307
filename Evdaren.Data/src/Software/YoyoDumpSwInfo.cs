/*
 * Describes firmware and hardware identification for a dump: image names, build and hardware ids,
 * MAC versions, trigger data, debug configuration names and flags. Most properties carry a
 * FormatAttribute that tells ToStringData how to print them. ToString covers the members without
 * one: DebugMonitorMode and the image-type map. Equality and hashing use only a subset of the
 * fields, namely the build tag, the two flags and the hardware and RF ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Evdaren.Data.Region;
using Evdaren.Data.Software.Attributes;

namespace Evdaren.Data.Software
{
	public class YoyoDumpSwInfo : IYoyoDumpSwInfo, IFwRegionData, IEquatable<YoyoDumpSwInfo>
	{
		/// <summary>
		/// This mirrors TriggerReason. It has no FormatAttribute, so ToStringData does not print
		/// it.
		/// </summary>
		public int EventReason => TriggerReason;

		/// <summary>
		/// With no prefix and no format width, the value is printed as it stands, as in
		/// "FwImageName=abc" followed by a newline.
		/// </summary>
		[Format("{0}={1}{2}{3}")]
		public string FwImageName { get; set; }

		[Format("{0}={1}{2:X8}{3}")]
		public string BuildTag { get; set; }

		/// <summary>
		/// A byte of 26 prints as "uCodeBuildType=0x0000001A", because the "0x" prefix comes before
		/// the value padded to eight hex digits.
		/// </summary>
		[Format("{0}={1}{2:X8}{3}", "0x")]
		public byte uCodeBuildType { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public byte uCodeBuildSubType { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int HwStep { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int HwType { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int RfIdflavor { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int RfIdDash { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int RfIdStep { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int RfIdType { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int LowerMacMajorVersion { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int LowerMacMinorVersion { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int UpperMacMajorVersion { get; set; }

		[Format("{0}={1}{2:X8}{3}", "0x")]
		public int UpperMacMinorVersion { get; set; }

		[Format("{0}={1}{2}{3}")]
		public int TriggerTimePoint { get; set; }

		[Format("{0}={1}{2}{3}")]
		public int TriggerReason { get; set; }

		/// <summary>
		/// ToStringData replaces this array with bracketed text such as "[1,2,3]" before the format
		/// is applied.
		/// </summary>
		[Format("{0}={1}{2}{3}")]
		public byte[] ExpectedRegionIDs { get; set; }

		[Format("{0}={1}{2}{3}")]
		public string ExternalYoyoFile { get; set; }

		[Format("{0}={1}{2}{3}")]
		public string ImageName { get; set; }
		
		[Format("{0}={1}{2}{3}")]
		public string InternalDebugConfigName { get; set; }

		[Format("{0}={1}{2}{3}")]
		public string ExternalDebugConfigName { get; set; }

		/// <summary>
		/// The list is get-only and starts empty, so callers fill it with Add. ToString prints only
		/// the entries whose image type is not None.
		/// </summary>
		public List<Tuple<FwTlvDebugImageType, string>> ImageTypesToImageNamesMap { get; } = new List<Tuple<FwTlvDebugImageType, string>>();
		
		[Format("{0}={1}{2}{3}")]
		public bool PhyJacket { get; set; }

		[Format("{0}={1}{2}{3}")]
		public bool PhyCdb { get; set; }

		/// <summary>
		/// This has no FormatAttribute. ToString prints it in upper case.
		/// </summary>
		public DebugBufferLocation DebugMonitorMode { get; set; }
		#region Equal

		public bool Equals(YoyoDumpSwInfo other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Names, MAC versions, trigger fields and region ids are ignored, so two objects that
			// differ only in those fields are equal.
			return string.Equals(BuildTag, other.BuildTag)
			       && PhyJacket == other.PhyJacket
			       && PhyCdb == other.PhyCdb
			       && RfIdDash == other.RfIdDash
			       && RfIdStep == other.RfIdStep
			       && RfIdType == other.RfIdType
			       && HwStep == other.HwStep
			       && HwType == other.HwType;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((YoyoDumpSwInfo)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The hash uses the same eight fields as Equals, so equal objects always give the
				// same hash.
				int hashCode = (BuildTag != null ? BuildTag.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ HwStep;
				hashCode = (hashCode * 397) ^ HwType;
				hashCode = (hashCode * 397) ^ PhyCdb.GetHashCode();
				hashCode = (hashCode * 397) ^ PhyJacket.GetHashCode();
				hashCode = (hashCode * 397) ^ RfIdDash;
				hashCode = (hashCode * 397) ^ RfIdStep;
				hashCode = (hashCode * 397) ^ RfIdType;
				return hashCode;
			}
		}

		public static bool operator ==(YoyoDumpSwInfo left, YoyoDumpSwInfo right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(YoyoDumpSwInfo left, YoyoDumpSwInfo right)
		{
			return !Equals(left, right);
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			var sb = new StringBuilder();

			// Every entry ends with AppendLine, so the text always ends with a newline and
			// ToStringData's final AppendLine adds one more.
			sb.AppendLine("DebugMonitorMode=" + DebugMonitorMode.ToString().ToUpperInvariant());

			foreach (var item in ImageTypesToImageNamesMap.Where(t => t.Item1 != FwTlvDebugImageType.None))
			{
				// The enum name of the image type becomes the key prefix, giving entries of the
				// form "<ImageType>DebugConfigName=<name>".
				sb.AppendLine($"{item.Item1}DebugConfigName={item.Item2}");
			}
			return sb.ToString();
		}

		#endregion
	}
}
