/*
 * Holds the switches parsed by the CommandLine library and turns their raw text and numbers into
 * the typed values the test code reads. The test mode and each bus direction arrive as strings and
 * are looked up in fixed tables each time a derived property is read. An unrecognised string
 * therefore only fails when that property is used. Settings for each bus are regrouped into a
 * fresh BusOptions value.
 */
using CommandLine;
using CituInfra.Enums;
using OEMToolsCore;
using OEMToolsCore.Extensions;
using System;
using System.Collections.Generic;

namespace CituInfra
{
	public class CituOptions : OemOptions
	{
		// Commons
		[Option('c', "citu", Required = false, HelpText = "Citu indicator.")]
		public bool Citu { get; set; }
		/// <summary>
		/// Like the other bool switches, this is false unless the flag is given on the command
		/// line.
		/// </summary>
		[Option('s', "start", Required = false, HelpText = "Start test.")]
		public bool StartTest { get; set; }
		[Option('t', "stop", Required = false, HelpText = "Stop test.")]
		public bool StopTest { get; set; }
		[Option('r', "reset_config", Required = false, HelpText = "Reset config.")]
		public bool ResetConfig { get; set; }
		[Option('a', "no_automation", Required = false, HelpText = "No automation.")]
		public bool NoAutomation { get; set; }
		[Option("get_available_buses", Required = false, HelpText = "Get the current available buses to test")]
		public bool AvailableBuses { get; set; }
		/// <summary>
		/// Zero is the default packet count when the switch is absent.
		/// </summary>
		[Option("set_packets", Required = false, Default = 0U, HelpText = "Number of packets to send")]
		public uint NumberOfPackets { get; set; }
		[Option('v', "save", Required = false, Default = "", HelpText = "CSV path to save.")]
		public string CSVPath { get; set; } = string.Empty;
		[Option("set_data_pattern", Required = false, Default = "", HelpText = "Data pattern to send in packet")]
		public string DataPatternString { get; set; } = string.Empty;
		/// <summary>
		/// This is worked out on every read from the raw text by the description-lookup extension,
		/// so the raw string is the only stored state.
		/// </summary>
		public DataPattern DataPattern => DataPatternString.GetValueFromDescription<DataPattern>();
		[Option("set_marginal_confidence_level", Required = false, Default = ConfidenceLevel.Medium, HelpText = "Marginal test confidence.")]
		public ConfidenceLevel MarginalConfidenceLevel { get; set; }
		[Option("set_mpbr_data_source", Required = false, Default = MpbrDataSource.Urm, HelpText = "Buffer source for mpbr test")]
		public MpbrDataSource MpbrDataSource { get; set; }
		[Option('f', "set_marginal_full_run", Required = false, Default = "", HelpText = "Run marginal test in full mode")]
		public string MarginalFullRun { get; set; } = string.Empty;
		/// <summary>
		/// Kept as text rather than bool, and starts as "true" when the switch is not given.
		/// </summary>
		[Option("set_marginal_step_bi_directional", Required = false, HelpText = "Marginal test enable bi-directional for STEP.")]
		public string IsMarginalStepBiDirectional { get; set; } = "true";

		// Exlusive Options For Test
		private Dictionary<string, (TestType, TestMode)> _testTypeModeDict = new ()
		{
			["load_cont"] = (TestType.Load, TestMode.Continuous),
			["load_time"] = (TestType.Load, TestMode.Time),
			["packets"] = (TestType.Regular, TestMode.Packets),
			["cont"] = (TestType.Regular, TestMode.Continuous),
			["time"] = (TestType.Regular, TestMode.Time),
			["basic"] = (TestType.Basic, TestMode.Default),
			["marginal"] = (TestType.Marginal, TestMode.Default),
			["mpbr"] = (TestType.Mpbr, TestMode.Default),
		};
		[Option("mpbr_user_data_file_path", Required = false, Default = "", HelpText = "Path for data file for user data buffer mode")]
		public string UserDataFilePath { get; set; } = string.Empty;
		[Option('m', "set_test_mode", Required = false, HelpText = "Test mode")]
		public string TestModeString { get; set; } = string.Empty;
		/// <summary>
		/// TestType and TestMode read the same table entry, for example "load_time" gives Load with
		/// Time. An empty or unknown mode string throws KeyNotFoundException on read, so a valid
		/// mode must be set before either property is used.
		/// </summary>
		public TestType TestType => _testTypeModeDict[TestModeString].Item1;
		public TestMode TestMode => _testTypeModeDict[TestModeString].Item2;

		// Options For Bus
		[Option("set_rgi_config", Required = false, Default = "rgi_both_directions", HelpText = "Set RGI bus direction configuration")]
		public string RgiConfigString { get; set; } = string.Empty;
		[Option("set_rgi_correctable_errors", Required = false, Default = 0U, HelpText = "Set RGI number of correctable errors")]
		public uint RgiCorrectableErrors { get; set; }
		[Option("set_rgi_non_correctable_errors", Required = false, Default = 0U, HelpText = "Set RGI number of non correctable errors")]
		public uint RgiNonCorrectableErrors { get; set; }
		[Option("set_bri_config", Required = false, Default = "bri_both_directions", HelpText = "Set BRI bus direction configuration")]
		public string BriConfigString { get; set; } = string.Empty;
		[Option("set_bri_correctable_errors", Required = false, Default = 0U, HelpText = "Set BRI number of correctable errors")]
		public uint BriCorrectableErrors { get; set; }
		[Option("set_bri_non_correctable_errors", Required = false, Default = 0U, HelpText = "Set BRI number of non correctable errors")]
		public uint BriNonCorrectableErrors { get; set; }
		[Option("set_cnvio_config", Required = false, Default = "cnvio_packets_both_directions", HelpText = "Set CNVIO bus direction configuration")]
		public string CnvioConfigString { get; set; } = string.Empty;
		[Option("set_cnvio_correctable_errors", Required = false, Default = 0U, HelpText = "Set CNVIO number of correctable errors")]
		public uint CnvioCorrectableErrors { get; set; }
		[Option("set_cnvio_non_correctable_errors", Required = false, Default = 0U, HelpText = "Set CNVIO number of non correctable errors")]
		public uint CnvioNonCorrectableErrors { get; set; }
		/// <summary>
		/// Only CNVIO has a payload-error count, and only CnvioOptions copies it.
		/// </summary>
		[Option("set_cnvio_payload_errors", Required = false, Default = 0U, HelpText = "Set CNVIO number of payload errors")]
		public uint CnvioPayloadErrors { get; set; }

		/// <summary>
		/// All three buses share one table, so a key prefixed for another bus still resolves. For
		/// example, RgiConfigString set to "bri_disabled" gives Disabled. CNVIO keys carry an extra
		/// "packets_" part, unlike the RGI and BRI keys.
		/// </summary>
		private Dictionary<string, BusConfig> _busDirectionDict = new()
		{
			["rgi_disabled"] = BusConfig.Disabled,
			["rgi_crf_to_mac"] = BusConfig.Packets_CrfToMac,
			["rgi_mac_to_crf"] = BusConfig.Packets_MacToCrf,
			["rgi_both_directions"] = BusConfig.Packets_BothDirections,
			["bri_disabled"] = BusConfig.Disabled,
			["bri_crf_to_mac"] = BusConfig.Packets_CrfToMac,
			["bri_mac_to_crf"] = BusConfig.Packets_MacToCrf,
			["bri_both_directions"] = BusConfig.Packets_BothDirections,
			["cnvio_disabled"] = BusConfig.Disabled,
			["cnvio_packets_crf_to_mac"] = BusConfig.Packets_CrfToMac,
			["cnvio_packets_mac_to_crf"] = BusConfig.Packets_MacToCrf,
			["cnvio_packets_both_directions"] = BusConfig.Packets_BothDirections
		};
		/// <summary>
		/// A new struct is built on every read, so changing the returned value does not affect
		/// these options. A config string missing from the table throws here.
		/// </summary>
		public BusOptions RgiOptions => new()
		{
			BusType = BusType.RGI,
			BusConfig = _busDirectionDict[RgiConfigString],
			NonCorrectableErrors = this.RgiNonCorrectableErrors,
			CorrectableErrors = this.RgiCorrectableErrors
		};

		public BusOptions BriOptions => new()
		{
			BusType = BusType.BRI,
			BusConfig = _busDirectionDict[BriConfigString],
			NonCorrectableErrors = this.BriNonCorrectableErrors,
			CorrectableErrors = this.BriCorrectableErrors
		};

		/// <summary>
		/// This is the only bus whose options set PayloadErrors; the RGI and BRI values leave it at
		/// zero.
		/// </summary>
		public BusOptions CnvioOptions => new()
		{
			BusType = BusType.CNVIO,
			BusConfig = _busDirectionDict[CnvioConfigString],
			NonCorrectableErrors = this.CnvioNonCorrectableErrors,
			CorrectableErrors = this.CnvioCorrectableErrors,
			PayloadErrors = this.CnvioPayloadErrors
		};

		// Exlusive Options For Marginal
		[Option("set_statistics_interval", Required = false, Default = 0, HelpText = "Statistics sending interval")]
		public double StatisticsIntervalNum { get; set; }
		/// <summary>
		/// The number is taken as minutes and scaled to seconds, so 1.5 gives 90 seconds. The
		/// default of 0 gives a zero interval.
		/// </summary>
		public TimeSpan StatisticsInterval => TimeSpan.FromSeconds(StatisticsIntervalNum * 60);
		[Option("set_duration", Required = false, Default = 0, HelpText = "Test duration minutes")]
		public int DurationNumMinutes { get; set; }
		/// <summary>
		/// Whole minutes only; 0 gives a zero duration.
		/// </summary>
		public TimeSpan TestDuration => TimeSpan.FromMinutes(DurationNumMinutes);
		[Option("step_config", Required = false, Default = "", HelpText = "Yaml step margin file")]
		public string StepMarginConfigFile { get; set; } = string.Empty;
	}

	/// <summary>
	/// Being a struct, every copy is independent, and fields left unset stay zero or the enum's
	/// default.
	/// </summary>
	public struct BusOptions
	{
		public BusType BusType { get; set; }
		public BusConfig BusConfig { get; set; }
		public uint NonCorrectableErrors { get; set; }
		public uint CorrectableErrors { get; set; }
		public uint PayloadErrors { get; set; }
	}
}
