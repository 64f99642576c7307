/*
 * Builds a "Basic test" message holding one pass/fail entry per bus, added in call order. RGI, BRI
 * and CNVIO take their results from the packet statistics of each direction. STEP is added only
 * from its own LFSR statistics. ToString prints each bus with Pass or Fail for both directions.
 */
using CituInfra.Enums;
using CituInfra.Messages.SubMessages;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Messages;
using System;
using System.Collections.Generic;
using System.Text;

namespace CituInfra.Messages
{
	[Serializable]
	public class BasicTestMessage : MessageBase<IList<BusStatusSubMessage>>
	{
		#region Const
		private const string MESSAGE_TYPE = "Basic test";
		#endregion

		#region Fields
		/// <summary>
		/// Maps a direction result to the word shown in the text report: true gives "Pass", false
		/// gives "Fail".
		/// </summary>
		private readonly Func<bool, string> BoolToStatus = x => x ? "Pass" : "Fail";
		#endregion

		#region Ctor
		public BasicTestMessage() : base(MESSAGE_TYPE)
		{
			Data = new List<BusStatusSubMessage>();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds one entry per listed bus, using only the Packets traffic of each direction. Calling
		/// again adds further entries rather than replacing earlier ones.
		/// </summary>
		public void ParseStatistics(CRFStatistics CRFStatistics, IEnumerable<BusType> availableBusTypes) 
		{
			foreach (var busType in availableBusTypes) 
			{
				// STEP has no CRF statistics entry, so it is left to the StepStatistics overload.
				if (busType == BusType.STEP) 
				{
					continue;
				}

				var currentBus = CRFStatistics[busType];
				var macToCrfStatistics = currentBus[BusTrafficDirection.MacToCrf][BusTrafficType.Packets];
				var crfToMacStatistics = currentBus[BusTrafficDirection.CrfToMac][BusTrafficType.Packets];
				var busStatusSubMessage = new BusStatusSubMessage(busType, macToCrfStatistics.IsPass, crfToMacStatistics.IsPass);
				Data?.Add(busStatusSubMessage);
			}
		}

		/// <summary>
		/// The I2R result is stored as the Mac-to-CRF result and the R2I result as CRF-to-Mac, both
		/// taken from LFSR traffic.
		/// </summary>
		public void ParseStatistics(StepStatistics StepStatistics) 
		{
			var macToCrfStatistics = StepStatistics[BusTrafficDirectionStep.I2R][BusTrafficTypeStep.Lfsr];
			var crfToMacStatistics = StepStatistics[BusTrafficDirectionStep.R2I][BusTrafficTypeStep.Lfsr];
			var busStatusSubMessage = new BusStatusSubMessage(BusType.STEP, macToCrfStatistics.IsPass, crfToMacStatistics.IsPass);
			Data?.Add(busStatusSubMessage);
		}
		#endregion

		#region Overloaded Methods
		public override string ToString()
		{
			var sb = new StringBuilder();

			// With no data the result is an empty string.
			if (Data != null) 
			{
				foreach (var busStatus in Data) 
				{
					sb?.AppendLine(busStatus.BusType.ToString());
					sb?.AppendLine($"\tMac -> CRF: {BoolToStatus(busStatus.IsMacToCrfPass)}");
					sb?.AppendLine($"\tCRF -> Mac: {BoolToStatus(busStatus.IsCrfToMacPass)}");
				}
			}

			return sb.ToString();
		}
		#endregion
	}
}
