using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Xunit;
using static EtwCore.Tests.EventFiles;

namespace EtwCore.Tests
{
    public class DataCollectorTests
    {
        private static readonly Guid ProviderA = Guid.NewGuid();
        private static readonly Guid ProviderB = Guid.NewGuid();
        private static readonly Guid ProviderCustom = Guid.NewGuid();
        private static readonly Guid ProviderOther = Guid.NewGuid();

        private class Consumer : IRealTimeDataConsumer
        {
            internal readonly BlockingCollection<IRealTimeData> Received = new BlockingCollection<IRealTimeData>();
            internal readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            internal TimeSpan FirstDelay;

            public void ConsumeData(IRealTimeData data)
            {
                if (!Started.IsSet)
                {
                    Started.Set();
                    Thread.Sleep(FirstDelay);
                }
                Received.Add(data);
            }

            internal IRealTimeData Next()
            {
                Assert.True(Received.TryTake(out var data, TimeSpan.FromSeconds(10)), "no event arrived");
                return data;
            }
        }

        [Fact]
        public void GatherBuffer_ReturnsOnlyTheProvidersEvents_AndNothingForAMissingFile()
        {
            var path = Path.Combine(NewDirectory(), "trace.etl");
            File.WriteAllLines(path, new[]
            {
                Line(ProviderA, 1, 6, data: "0102", payloads: "{\"Size\":2}"),
                Line(ProviderOther, 2),
                Line(ProviderA, 3, 7, data: "FF"),
            });
            var collector = DataCollectorFactory.CreateNew().GetEtlFileCollector((EtlFileData)null);

            var buffers = collector.GatherBuffer(path, ProviderA).ToList();

            Assert.Equal(new[] { 1, 3 }, buffers.Select(b => b.Id));
            Assert.Equal(new[] { 6, 7 }, buffers.Select(b => b.Version));
            Assert.Equal(new byte[] { 1, 2 }, buffers[0].Data);
            Assert.Equal(2L, buffers[0].Payloads["Size"]);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), buffers[0].SysDateTime.ToUniversalTime());
            Assert.Empty(collector.GatherBuffer(path + ".missing", ProviderA));
        }

        [Fact]
        public void GatherBuffer_WithCustomManifest_NamesEventsAndKeepsTheFilteredOnes()
        {
            var directory = NewDirectory();
            var manifest = Path.Combine(directory, "custom.man");
            File.WriteAllText(manifest, Manifest(ProviderCustom, 7, "CustomEvent"));
            var path = Path.Combine(directory, "trace.etl");
            File.WriteAllLines(path, new[]
            {
                Line(ProviderCustom, 7, data: "AA"),
                Line(ProviderCustom, 8, data: "BB"),
                Line(ProviderOther, 7),
            });
            var etlFileData = new EtlFileData { ManifestFilePath = manifest };
            etlFileData.Filters.Add("CustomEvent");

            var buffers = DataCollectorFactory.CreateNew().GetEtlFileCollector(etlFileData).GatherBuffer(path, ProviderCustom).ToList();

            Assert.Equal(new byte[] { 0xAA }, Assert.Single(buffers).Data);
        }

        [Fact]
        public void FileCollector_RecordsTheEnabledProvidersToTheEtlFile()
        {
            var directory = NewDirectory();
            var feed = Path.Combine(directory, "session-events.jsonl");
            File.WriteAllLines(feed, new[] { Line(ProviderA, 1, data: "01"), Line(ProviderOther, 2), Line(ProviderA, 3, data: "03") });
            var configuration = new FileDataConfiguration
            {
                FilePath = Path.Combine(directory, "record", "trace.etl"),
                ProvidersConfiguration = new[] { new ManifestProviderConfiguration { ProviderId = ProviderA } },
                SessionConfiguration = { SessionName = feed },
            };
            var collector = DataCollectorFactory.CreateNew().GetEtlFileCollector(configuration);

            collector.StartCollecting();
            var files = collector.StopCollecting().ToList();

            Assert.Equal(configuration.FilePath, Assert.Single(files));
            var recorded = DataCollectorFactory.CreateNew().GetEtlFileCollector((EtlFileData)null).GatherBuffer(files[0], ProviderA);
            Assert.Equal(new[] { 1, 3 }, recorded.Select(b => b.Id));
            Assert.Empty(DataCollectorFactory.CreateNew().GetEtlFileCollector((EtlFileData)null).GatherBuffer(files[0], ProviderOther));
        }

        [Fact]
        public void FileCollector_WithASizeLimit_RenamesOnlyItsPiecesAndKeepsACircularBuffersFile()
        {
            var directory = NewDirectory();
            var feed = Path.Combine(directory, "session-events.jsonl");
            File.WriteAllLines(feed, new[] { Line(ProviderA, 1, data: "01") });
            // The folder bears the file's name; an unrelated file and an earlier renamed piece lie in it.
            var record = Directory.CreateDirectory(Path.Combine(directory, "trace")).FullName;
            File.WriteAllText(Path.Combine(record, "other.etl"), "");
            File.WriteAllText(Path.Combine(record, "trace(_9).etl"), "");
            List<string> Collect(int circularBufferMB)
            {
                var collector = DataCollectorFactory.CreateNew().GetEtlFileCollector(new FileDataConfiguration
                {
                    FilePath = Path.Combine(record, "trace.etl"), FileMaxSizeMegaBytes = 1,
                    ProvidersConfiguration = new[] { new ManifestProviderConfiguration { ProviderId = ProviderA } },
                    SessionConfiguration = { SessionName = feed, CircularBufferMB = circularBufferMB },
                });
                collector.StartCollecting();
                return collector.StopCollecting().Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToList();
            }

            Assert.Equal(new[] { "other.etl", "trace(_1).etl", "trace(_9).etl" }, Collect(0));
            // A circular buffer writes the one base file, which stays.
            Assert.Contains("trace.etl", Collect(1));
            var recorded = DataCollectorFactory.CreateNew().GetEtlFileCollector((EtlFileData)null).GatherBuffer(Path.Combine(record, "trace.etl"), ProviderA);
            Assert.Equal(new[] { 1 }, recorded.Select(b => b.Id));
        }

        [Fact]
        public void RealTimeCollector_DeliversLiveEventsOfEachKindOfProvider()
        {
            var directory = NewDirectory();
            var manifest = Path.Combine(directory, "custom.man");
            File.WriteAllText(manifest, Manifest(ProviderCustom, 7, "CustomEvent"));
            var feed = Path.Combine(directory, "live.jsonl");
            File.WriteAllLines(feed, new[]
            {
                Line(ProviderA, 1, 2, data: "0300AABBCC", payloads: "{\"RSSI\":-40}"),
                Line(ProviderOther, 2, name: "Other"),
                Line(ProviderB, 3, name: "BEvent", payloads: "{\"Text\":\"x\",\"Bytes\":[1,2]}"),
                Line(ProviderCustom, 7, data: "0102"),
            });
            var configuration = new RealTimeDataConfiguration
            {
                ProvidersConfiguration = new ProviderConfiguration[]
                {
                    new NonManifestProviderConfiguration { ProviderId = ProviderA },
                    new ManifestProviderConfiguration { ProviderId = ProviderB },
                    new CustomManifestProviderConfiguration { ProviderId = ProviderCustom, ManifestFilePath = manifest },
                },
                SessionConfiguration = { SessionName = feed },
            };
            var consumer = new Consumer();
            var collector = DataCollectorFactory.CreateNew().GetRealTimeDataCollector(configuration);

            collector.StartCollecting(consumer);
            try
            {
                var first = consumer.Next();
                Assert.Equal((ProviderA, 1, 2), (first.ProviderGuid, first.EventId, first.EventVersion));
                Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, first.Data);
                Assert.Equal(-40L, first.PayloadsMap["RSSI"]);

                var second = consumer.Next();
                Assert.Equal((ProviderB, "BEvent", "x"), (second.ProviderGuid, second.EventName, second.PayloadsMap["Text"]));
                Assert.Equal(new byte[] { 1, 2 }, second.PayloadsMap["Bytes"]);

                var custom = consumer.Next();
                Assert.Equal((ProviderCustom, "CustomEvent"), (custom.ProviderGuid, custom.EventName));

                // Lines appended to the session's events file arrive while the session runs.
                File.AppendAllLines(feed, new[] { Line(ProviderA, 4) });
                Assert.Equal(4, consumer.Next().EventId);
                Assert.Throws<Exception>(() => collector.StartCollecting(consumer));
            }
            finally
            {
                collector.StopCollecting();
            }
            Assert.Empty(consumer.Received);
        }

        [Fact]
        public void RealTimeCollector_StopFlushesQueuedEventsInOrderAfterTheOneInProgress()
        {
            var feed = Path.Combine(NewDirectory(), "live.jsonl");
            File.WriteAllLines(feed, new[] { Line(ProviderA, 1, data: "07"), Line(ProviderA, 2), Line(ProviderA, 3) });
            var configuration = new RealTimeDataConfiguration
            {
                ProvidersConfiguration = new[] { new NonManifestProviderConfiguration { ProviderId = ProviderA } },
                SessionConfiguration = { SessionName = feed },
            };
            var consumer = new Consumer { FirstDelay = TimeSpan.FromSeconds(1) };
            var collector = DataCollectorFactory.CreateNew().GetRealTimeDataCollector(configuration);

            collector.StartCollecting(consumer);
            Assert.True(consumer.Started.Wait(TimeSpan.FromSeconds(10)), "no event arrived");
            // Events 2 and 3 reach the queue while the consumer still holds event 1.
            Thread.Sleep(200);
            collector.StopCollecting();

            var received = new[] { consumer.Next(), consumer.Next(), consumer.Next() };
            Assert.Equal(new[] { 1, 2, 3 }, received.Select(d => d.EventId));
            // A one-byte payload is too short for a length prefix and is kept whole.
            Assert.Equal(new byte[] { 7 }, received[0].Data);
        }

        [Fact]
        public void Collectors_RejectMissingConfigurationAndConsumer()
        {
            var factory = DataCollectorFactory.CreateNew();
            Assert.Throws<NullReferenceException>(() => factory.GetRealTimeDataCollector(null));
            Assert.Throws<NullReferenceException>(() => factory.GetRealTimeDataCollector(new RealTimeDataConfiguration()));
            Assert.Throws<ArgumentException>(() => factory.GetRealTimeDataCollector(new RealTimeDataConfiguration { ProvidersConfiguration = new List<ProviderConfiguration>() }));
            var collector = factory.GetRealTimeDataCollector(new RealTimeDataConfiguration
            {
                ProvidersConfiguration = new[] { new NonManifestProviderConfiguration { ProviderId = ProviderA } },
            });
            Assert.Throws<ArgumentNullException>(() => collector.StartCollecting(null));

            // A session whose events cannot be opened fails every retry, and Start reports them all.
            var noEvents = factory.GetRealTimeDataCollector(new RealTimeDataConfiguration
            {
                ProvidersConfiguration = new[] { new NonManifestProviderConfiguration { ProviderId = ProviderA } },
                SessionConfiguration = { SessionName = Path.Combine(NewDirectory(), "missing.jsonl") },
            });
            Assert.Throws<AggregateException>(() => noEvents.StartCollecting(new Consumer()));
        }
    }
}
