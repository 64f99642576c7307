/*
 * Holds one bus's pass/fail result for each direction. In JSON the bus appears as an upper-case
 * name under "bus" instead of the enum value, next to the two flags.
 */
using Newtonsoft.Json;
using System;
using CituInfra.Enums;

namespace CituInfra.Messages.SubMessages
{
	[Serializable]
	public class BusStatusSubMessage
	{

		/// <summary>
		/// The empty constructor leaves the bus at the enum default and both flags false.
		/// </summary>
		public BusStatusSubMessage() { }
		public BusStatusSubMessage(BusType busType, bool isMacToCrfPass, bool isCrfToMacPass)
		{
			this.BusType = busType;
			this.IsMacToCrfPass = isMacToCrfPass;
			this.IsCrfToMacPass = isCrfToMacPass;
		}

		[JsonIgnore]
		public BusType BusType { get; private set; }

		[JsonProperty("bus")]
		public string BusName => BusType.ToString().ToUpper();
		[JsonProperty("macToCrf")]
		public bool IsMacToCrfPass { get; private set; }
		[JsonProperty("crfToMac")]
		public bool IsCrfToMacPass { get; private set; }
	}
}
