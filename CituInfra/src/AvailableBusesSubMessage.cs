/*
 * Turns a sequence of bus types into four yes/no flags, one per known bus. They are written to
 * JSON under short lower-case keys and printed as one "name: value" line each.
 */
using CituInfra.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CituInfra
{
	[Serializable]
	public class AvailableBusesSubMessage
	{
		[JsonProperty("cnvio")]
		public bool cnvio { get; private set; }
		[JsonProperty("rgi")]
		public bool rgi { get; private set; }
		[JsonProperty("bri")]
		public bool bri { get; private set; }
		[JsonProperty("step")]
		public bool step { get; private set; }

		/// <summary>
		/// A flag is true if its bus appears anywhere in the input, so duplicates change nothing
		/// and other bus values are ignored. The LINQ Contains calls throw on a null sequence.
		/// </summary>
		public AvailableBusesSubMessage(IEnumerable<BusType> availableBuses)
		{
			this.cnvio = availableBuses.Contains(BusType.CNVIO);
			this.rgi = availableBuses.Contains(BusType.RGI);
			this.bri = availableBuses.Contains(BusType.BRI);
			this.step = availableBuses.Contains(BusType.STEP);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"{nameof(cnvio)}: {cnvio}");
			sb.AppendLine($"{nameof(rgi)}: {rgi}");
			sb.AppendLine($"{nameof(bri)}: {bri}");
			sb.AppendLine($"{nameof(step)}: {step}");
			return sb.ToString();
		}
	}
}
