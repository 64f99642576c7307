/*
 * Collects CRF test statistics as comma-separated lines and writes them to a file from a
 * background loop. The constructor queues the header line, so it is the first line written.
 * InsertStatisticsAsync queues one line per available bus, and lines can be queued before Start.
 * Start checks the path and runs WorkerAsync, which deletes any existing file and then appends
 * whatever the queue holds every 100 ms. Stop cancels that loop, after which the worker writes the
 * remaining lines once and ends.
 */
using CituInfra.Configurations.CnvioMargining;
using CituInfra.Enums;
using CituInfra.Exceptions;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using OEMToolsCore.Enums;
using OEMToolsCore.Extensions;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace CituInfra.DAL
{
    public class StatisticsCsvDAL
    {
        private readonly HwType mCrfType;
        private readonly MacType mMacType;
        private readonly IEnumerable<BusType> mAvailableBusTypes;
        /// <summary>
        /// Used only for the Date column; defaults to DateTimeProvider when none is passed.
        /// </summary>
        private readonly IDateTimeProvider mDateTimeProvider;
        private string mFilePath = string.Empty;
        /// <summary>
        /// Shared between callers of InsertStatisticsAsync and the worker thread, hence the
        /// concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<string> mLines = new();
        /// <summary>
        /// Cancelled by Stop and polled by WorkerAsync; it is never reset, so a stopped instance
        /// stays stopped.
        /// </summary>
        private readonly CancellationTokenSource mCts = new();
        public StatisticsCsvDAL(HwType crfType, MacType macType, IEnumerable<BusType> availableBusTypes, IDateTimeProvider? dateTimeProvider = null)
        {
            mCrfType = crfType;
            mMacType = macType;
            mAvailableBusTypes = availableBusTypes;
            mDateTimeProvider = dateTimeProvider ?? new DateTimeProvider();

            AddHeaderLine();
        }

        /// <summary>
        /// Returns without waiting for the worker, so the final flush may still be running when
        /// this returns.
        /// </summary>
        public void Stop()
        {
            mCts.Cancel();
        }

        public void Start(string csvFilePath)
        {
            // The extension check is case-sensitive, so a path ending in .CSV throws just like an
            // empty path.
            if(string.IsNullOrEmpty(csvFilePath) || !csvFilePath.EndsWith(".csv"))
            {
                throw new InvalidCsvFilePathException(csvFilePath);
            }
            mFilePath = csvFilePath;
            // The worker task is discarded, so an exception it throws, such as from deleting the
            // old file, does not reach the caller.
            _ = Task.Run(WorkerAsync);
        }

        /// <summary>
        /// All work is synchronous and the returned task is already complete. Each bus in
        /// mAvailableBusTypes gives one row that starts from GetDefaultValues, so any column the
        /// parse helpers leave unset stays NA.
        /// </summary>
        public Task InsertStatisticsAsync(FlowConfigurations flowConfigurations, CRFStatistics statistics, DateTime startTestTime)
        {
            StringBuilder line = new();

            foreach (var bus in mAvailableBusTypes)
            {
                IDictionary<CsvColumn, string> parsedData = GetDefaultValues(startTestTime, bus);
                if (bus.Equals(BusType.CNVIO))
                {
                    // CNVIO rows depend on the configured BusConfig. Bitstream modes use bit
                    // counters, other modes use packet counters plus payload errors, and the
                    // margining columns are filled in both cases.
                    if (flowConfigurations.CrfConfigurations[bus].IsBitStream)
                    {
                        // Interface reads CNVIO BitStream for these rows.
                        parsedData[CsvColumn.Interface] += " BitStream";
                        parsedData.Append(ParseBitStreamData(statistics[bus]));
                    }
                    else
                    {
                        parsedData.Append(ParsePacketsData(statistics[bus]));
                        parsedData.Append(ParsePayloadErrorsPackets(statistics[bus]));
                    }
                    parsedData.Append(ParseCnvioMarginingConfigurations(flowConfigurations.CnvioMarginingCrfConfigurations));
                    parsedData.Append(ParseCnvioMarginingMacConfigurations(flowConfigurations.CnvioMarginingMacConfigurations));
                }
                else
                {
                    // Non-CNVIO buses get only packet columns, so their payload and margining
                    // columns stay NA.
                    parsedData.Append(ParsePacketsData(statistics[bus]));
                }

                // Iterates the same enum order as AddHeaderLine so each value falls under its
                // header.
                foreach (var column in Enum.GetValues<CsvColumn>())
                {
                    line.Append($"{parsedData[column]},");
                }
                // Drops the trailing comma, so a,b, becomes a,b.
                mLines.Enqueue(line.ToString()[..^1]);

                // The builder is reused for the next bus.
                line.Clear();
            }
            return Task.CompletedTask;
        }
        private void AddHeaderLine()
        {
            StringBuilder line = new();
            foreach (var column in Enum.GetValues<CsvColumn>())
            {
                // Header text comes from each column's description, not its enum name.
                line.Append($"{column.GetDescription()},");
            }
            mLines.Enqueue(line.ToString()[..^1]);//[..^1] means the remove the last char
        }

        private Task WorkerAsync()
        {
            // Each Start begins a new file instead of appending to an earlier run's output.
            if (File.Exists(mFilePath))
            {
                File.Delete(mFilePath);
            }

            // A bare file name has no directory part, so the file is written to the current
            // directory.
            var directory = Path.GetDirectoryName(mFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Kept across rounds so text whose write failed is retried together with newer lines.
            StringBuilder lines = new();

            while (!mCts.IsCancellationRequested)
            {
                while (mLines.TryDequeue(out var queueLine))
                {
                    lines.Append($"{queueLine}\n");
                }

                if (lines.Length > 0)
                {
                    try
                    {
                        File.AppendAllText(mFilePath, lines.ToString());
                        lines.Clear();
                    }
                    catch (IOException)
                    {
                        // The file is held open by another program; the lines stay for the next round.
                    }
                }

                // New lines wait up to this interval before being written.
                Thread.Sleep(100);
            }

            // Lines queued after the last flush are written once more after cancellation.
            while (mLines.TryDequeue(out var queueLine))
            {
                lines.Append($"{queueLine}\n");
            }
            if (lines.Length > 0)
            {
                File.AppendAllText(mFilePath, lines.ToString());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Chooses the second argument for MacToCrf and the third for any other direction. For
        /// example, (CrfToMac, ReceivedPacketsMacToCrf, ReceivedPacketsCrfToMac) gives
        /// ReceivedPacketsCrfToMac.
        /// </summary>
        private readonly Func<BusTrafficDirection, CsvColumn, CsvColumn, CsvColumn> ColumnByDirection = (x, y, z)
                    => x.Equals(BusTrafficDirection.MacToCrf) ? y : z;
        /// <summary>
        /// Fills seven columns per traffic direction from the Packets statistics.
        /// </summary>
        private IDictionary<CsvColumn, string> ParsePacketsData(CRFBusStatistics CRFBusStatistics)
        {
            Dictionary<CsvColumn, string> parsedData = new();

            foreach (var direction in Enum.GetValues<BusTrafficDirection>())
            {
                CRFPacketsStatistics crfBusStatistics =
                    CRFBusStatistics[direction][BusTrafficType.Packets].ToCrfPacketStatistics();
                // Per is formatted with the invariant culture so that a decimal comma from the
                // current culture cannot split the field in a comma-separated row.
                Dictionary<CsvColumn, string> partOfParsedData = new()
                {
                    [ColumnByDirection(direction, CsvColumn.GeneratedPacketsMacToCrf, CsvColumn.GeneratedPacketsCrfToMac)] =
                        crfBusStatistics.TransmittedPackets.ToString(),
                    [ColumnByDirection(direction, CsvColumn.ReceivedPacketsMacToCrf, CsvColumn.ReceivedPacketsCrfToMac)] =
                        crfBusStatistics.ReceivedPackets.ToString(),
                    [ColumnByDirection(direction, CsvColumn.InjectedCorrectableErrorsMacToCrf, CsvColumn.InjectedCorrectableErrorsCrfToMac)] =
                        crfBusStatistics.InjectedCorrectableErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.CorrectableErrorsMacToCrf, CsvColumn.CorrectableErrorsCrfToMac)] =
                        crfBusStatistics.CorrectableErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.InjectedNonCorrectableErrorsMacToCrf, CsvColumn.InjectedNonCorrectableErrorsCrfToMac)] =
                        crfBusStatistics.InjectedNonCorrectableErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.NonCorrectableErrorsMacToCrf, CsvColumn.NonCorrectableErrorsCrfToMac)] =
                        crfBusStatistics.NonCorrectableErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.PerOrBerMacToCrf, CsvColumn.PerOrBerCrfToMac)] =
                        crfBusStatistics.Per.ToString(CultureInfo.InvariantCulture)
                };

                parsedData.Append(partOfParsedData);
            }

            return parsedData;
        }
        /// <summary>
        /// Reuses packet columns for bit counters. ReceivedBits goes under ReceivedPackets,
        /// InjectedErrors and NumberOfErrors go under the correctable-error columns, and Ber goes
        /// under PerOrBer. The generated and non-correctable columns are not set here.
        /// </summary>
        private IDictionary<CsvColumn, string> ParseBitStreamData(CRFBusStatistics CRFBusStatistics)
        {
            Dictionary<CsvColumn, string> parsedData = new();

            foreach (var direction in Enum.GetValues<BusTrafficDirection>())
            {
                CRFBitstreamStatistics crfBusStatistics = CRFBusStatistics[direction][BusTrafficType.BitStream].ToCrfBitStreamStatistics();
                var partOfParsedData = new Dictionary<CsvColumn, string>
                {
                    [ColumnByDirection(direction, CsvColumn.ReceivedPacketsMacToCrf, CsvColumn.ReceivedPacketsCrfToMac)] =
                        crfBusStatistics.ReceivedBits.ToString(),
                    [ColumnByDirection(direction, CsvColumn.InjectedCorrectableErrorsMacToCrf, CsvColumn.InjectedCorrectableErrorsCrfToMac)] =
                        crfBusStatistics.InjectedErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.CorrectableErrorsMacToCrf, CsvColumn.CorrectableErrorsCrfToMac)] =
                        crfBusStatistics.NumberOfErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.PerOrBerMacToCrf, CsvColumn.PerOrBerCrfToMac)] =
                        crfBusStatistics.Ber.ToString(CultureInfo.InvariantCulture),
                };

                parsedData.Append(partOfParsedData);
            }

            return parsedData;
        }

        /// <summary>
        /// Adds the injected and received payload-error columns for both directions; only CNVIO
        /// packet rows call it.
        /// </summary>
        private IDictionary<CsvColumn, string> ParsePayloadErrorsPackets(CRFBusStatistics CRFBusStatistics)
        {
            Dictionary<CsvColumn, string> parsedData = new();

            foreach (var direction in Enum.GetValues<BusTrafficDirection>())
            {
                CRFPacketsStatistics crfBusStatistics =
                    CRFBusStatistics[direction][BusTrafficType.Packets].ToCrfPacketStatistics();
                Dictionary<CsvColumn, string> partOfParsedData = new()
                {
                    [ColumnByDirection(direction, CsvColumn.InjectedPayloadErrorsMacToCrf, CsvColumn.InjectedPayloadErrorsCrfToMac)] =
                        crfBusStatistics.InjectedPayloadErrors.ToString(),
                    [ColumnByDirection(direction, CsvColumn.ReceivedPayloadErrorsMacToCrf, CsvColumn.ReceivedPayloadErrorsCrfToMac)] =
                        crfBusStatistics.PayloadErrors.ToString(),
                };

                parsedData.Append(partOfParsedData);
            }

            return parsedData;
        }

        /// <summary>
        /// Every CsvColumn starts as NA, then the CRF, MAC and Interface columns and the two time
        /// columns are set.
        /// </summary>
        private IDictionary<CsvColumn, string> GetDefaultValues(DateTime startTime, BusType busType)
        {
            Dictionary<CsvColumn, string> values = new();

            foreach (var column in Enum.GetValues<CsvColumn>())
            {
                values.Add(column, "NA");
            }

            values[CsvColumn.CRF] = mCrfType.ToString();
            values[CsvColumn.MAC] = mMacType.ToString();
            values[CsvColumn.Interface] = busType.ToString();

            // StartTime keeps only the time of day of the test start, while Date records when this
            // row is built, with both date and seconds.
            values[CsvColumn.StartTime] = startTime.ToString("HH:mm:ss");
            values[CsvColumn.Date] = mDateTimeProvider.GetNow().ToString("yyyy-MM-dd.HH:mm:ss");

            return values;
        }

        /// <summary>
        /// Writes the eight CRF-side margining values through ToString.
        /// </summary>
        private IDictionary<CsvColumn, string> ParseCnvioMarginingConfigurations(CnvioMarginingCrfConfigurations conf)
        {
            return new Dictionary<CsvColumn, string>
            {
                [CsvColumn.CnvioTxClockDelay] = conf.TxClockDelay.ToString(),
                [CsvColumn.CnvioTxClockAmplitude] = conf.TxClockAmplitude.ToString(),
                [CsvColumn.CnvioTxClockCommonLevel] = conf.TxClockCommonLevel.ToString(),
                [CsvColumn.CnvioRxClockDelay] = conf.RxClockDelay.ToString(),
                [CsvColumn.CnvioRxDataDelay] = conf.RxDataDelay.ToString(),
                [CsvColumn.CnvioRxClockCommonLevel] = conf.RxClockCommonLevel.ToString(),
                [CsvColumn.CnvioRxClockDelayD0] = conf.RxClockDelayD0.ToString(),
                [CsvColumn.CnvioRxClockDelayD1] = conf.RxClockDelayD1.ToString(),
            };
        }

        /// <summary>
        /// The P0 values go to the Delay columns and the P90 values to the Data columns.
        /// </summary>
        private IDictionary<CsvColumn, string> ParseCnvioMarginingMacConfigurations(CnvioMarginingMacConfigurations conf)
        {
            return new Dictionary<CsvColumn, string>
            {
                [CsvColumn.CnvioMacRxClockDelayD0] = conf.RxClockDelayD0P0.ToString(),
                [CsvColumn.CnvioMacRxClockDataD0] = conf.RxClockDelayD0P90.ToString(),
                [CsvColumn.CnvioMacRxClockDelayD1] = conf.RxClockDelayD1P0.ToString(),
                [CsvColumn.CnvioMacRxClockDataD1] = conf.RxClockDelayD1P90.ToString(),
            };
        }
    }
}
