/*
 * Carries one bus's full statistics for JSON output. One constructor fills the CRF pair for RGI,
 * BRI or CNVIO; the other fills the I2R and R2I pair for STEP. The pair not set stays null. Its
 * value properties then return null through the null-conditional calls, so each message carries
 * values for only one kind of bus.
 */
using CituInfra.Enums;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CituInfra.Messages.SubMessages
{
	[Serializable]
	public class CRFBusStatisticsSubMessage
	{
		public CRFBusStatisticsSubMessage(BusType busType, CRFStatisticsBase macToCrfStatistics, CRFStatisticsBase crfToMacStatistics) 
		{
			this.BusType = busType;
			this.MacToCrfStatistics = macToCrfStatistics;
			this.CrfToMacStatistics = crfToMacStatistics;
		}

		/// <summary>
		/// The parameter names are mapped onto STEP directions: the first argument becomes I2R and
		/// the second becomes R2I.
		/// </summary>
		public CRFBusStatisticsSubMessage(StepStatisticsBase macToCrfStatistics, StepStatisticsBase crfToMacStatistics) 
		{
			this.BusType = BusType.STEP;
			this.I2RStepStatistics = macToCrfStatistics;
			this.R2IStepStatistics = crfToMacStatistics;
		}

		[JsonIgnore]
		public BusType BusType { get; private set; }
		[JsonIgnore]
		public CRFStatisticsBase MacToCrfStatistics { get; private set; }
		[JsonIgnore]
		public CRFStatisticsBase CrfToMacStatistics { get; private set; }
		[JsonIgnore]
		public StepStatisticsBase I2RStepStatistics { get; private set; }
		public StepStatisticsBase R2IStepStatistics { get; private set; }

		[JsonProperty("bus")]
		public string BusName => BusType.ToString().ToUpper();
		[JsonProperty("macToCrf")]
		public IDictionary<string, string>? MacToCrfValues => MacToCrfStatistics?.ConvertValuesToDictionary();
		[JsonProperty("crfToMac")]
		public IDictionary<string, string>? CrfToMacValues => CrfToMacStatistics?.ConvertValuesToDictionary();
		[JsonProperty("i2r")]
		public IDictionary<string, string>? I2RValues => I2RStepStatistics?.ConvertValuesToDictionary();
		[JsonProperty("r2i")]
		public IDictionary<string, string>? R2IValues => R2IStepStatistics?.ConvertValuesToDictionary();
	}
}
