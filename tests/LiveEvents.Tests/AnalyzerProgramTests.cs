using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LiveEvents.Tests
{
    /// <summary>
    /// Runs BTAnalyzer (dotnet BTAnalyzer.dll switches) with its shipped configuration files: one
    /// analyzer, ConnectionSetup = Create_Connection (5 s step timeout), then Connection_Complete or
    /// LE_Connection_Complete, then Encryption_Change and Read_Remote_Version_Complete in any order;
    /// Disconnection_Complete resets it; a dump needs 100 ms &lt; elapsed &lt;= 10 s.
    /// </summary>
    public sealed class AnalyzerProgramTests : IDisposable
    {
        private readonly string m_Folder = Directory.CreateTempSubdirectory("btanalyzer").FullName;
        private string m_Program = AppContext.BaseDirectory;

        private static JObject Event(string name, int ms, JObject data = null) => new JObject
        {
            ["ProviderGuid"] = "c615dea3-e5e3-4009-9773-ea7b243a48fe", ["EventName"] = name,
            ["SystemTime"] = (638000000000000000L + ms * 10000L).ToString(), ["Data"] = data ?? new JObject { ["Handle"] = "0001" }
        };

        private static JObject[] CompleteFlow(int start) => new[]
        {
            Event("Create_Connection", start), Event("Connection_Complete", start + 200),
            Event("Encryption_Change", start + 300), Event("Read_Remote_Version_Complete", start + 400)
        };

        /// <summary>
        /// The ETW stand-in's file: one event per line, its first payload the telemetry JSON line.
        /// </summary>
        private static string EtwLine(JObject e) => new JObject
        {
            ["ProviderGuid"] = "c615dea3-e5e3-4009-9773-ea7b243a48fe", ["EventName"] = "BTCombinedTelemetry",
            ["Payloads"] = new JObject { ["Json"] = e.ToString(Newtonsoft.Json.Formatting.None) }
        }.ToString(Newtonsoft.Json.Formatting.None);

        private string Run(params string[] args) => Run(null, args);

        /// <summary>
        /// whileRunning gets the started process; a realtime run reads the live session from events.jsonl.
        /// </summary>
        private string Run(Action<Process> whileRunning, params string[] args)
        {
            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = m_Folder, RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false
            };
            startInfo.Environment["TRACEEVENT_SESSION_FILE"] = Path.Combine(m_Folder, "events.jsonl");
            startInfo.ArgumentList.Add(Path.Combine(m_Program, "BTAnalyzer.dll"));
            foreach (var arg in args) startInfo.ArgumentList.Add(arg);
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                whileRunning?.Invoke(process);
                if (!process.WaitForExit(60000))
                {
                    process.Kill(true);
                    throw new TimeoutException("BTAnalyzer did not end:\n" + output.Result);
                }
                Assert.Equal(0, process.ExitCode);
            }
            return File.ReadAllText(Path.Combine(m_Folder, "BTAnalyzer.log"));
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(m_Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void JsonFileDumpsACompletedFlowAndAStepTimeout()
        {
            var events = new JArray(CompleteFlow(0));
            // Connection_Complete comes 6.5 s after its step started (timeout 5 s); then a reset.
            events.Add(Event("Create_Connection", 10000));
            events.Add(Event("Connection_Complete", 16500, new JObject { ["LinkType"] = "LE" }));
            events.Add(Event("Disconnection_Complete", 16600));
            var log = Run("-json", WriteFile("events.json", events.ToString()), "-loglvl", "INFO");

            Assert.Contains("overrided Event: Before Connection_Complete , After LE_Connection_Complete", log);
            Assert.Contains("elapsedMilliseconds:400, From:100 to:10000 -> Trigger PRINEREL", log);
            Assert.Contains("elapsedMilliseconds:6500, From:100 to:10000 -> Trigger PRINEREL", log);
            // A file run asks for no dump from the recorder; both requests reach that decision.
            Assert.Equal(2, Count(log, "NOT realtime - will NOT send DUMP"));
            // -loglvl INFO lets Info lines through.
            Assert.Contains("ParseEventCheck: No overrided Event for Create_Connection", log);
        }

        [Fact]
        public void JsonDirWritesOneCsvRowPerFinishedFlowByTheFlowRules()
        {
            WriteFile("dir/or_and_any_order.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 150, new JObject { ["LinkType"] = "BR" }),
                Event("Read_Remote_Version_Complete", 250), Event("Encryption_Change", 350)).ToString());
            WriteFile("dir/and_incomplete.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 150),
                Event("Encryption_Change", 250), Event("Encryption_Change", 350)).ToString());
            WriteFile("dir/reset.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 150), Event("Disconnection_Complete", 200),
                Event("Encryption_Change", 300), Event("Read_Remote_Version_Complete", 400)).ToString());
            WriteFile("dir/too_fast.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 20),
                Event("Encryption_Change", 40), Event("Read_Remote_Version_Complete", 60)).ToString());
            WriteFile("dir/too_slow.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 100),
                Event("Encryption_Change", 11000), Event("Read_Remote_Version_Complete", 12000)).ToString());
            Run("-jsondir", Path.Combine(m_Folder, "dir"));

            // FileName, TrinityFileInfo, AnalyzerName, EventName, EventTime, collect, within max, elapsed, min, max
            var rows = File.ReadAllLines(Path.Combine(m_Folder, "BTAnalyzerRecursive.csv")).Skip(1)
                .Select(l => l.Split(',').Select(f => f.Trim()).ToArray())
                .ToDictionary(r => Path.GetFileNameWithoutExtension(r[0]), r => string.Join(",", r[5], r[6], r[7]));
            Assert.Equal(new[] { "or_and_any_order", "too_fast", "too_slow" }, rows.Keys.OrderBy(k => k));
            Assert.Equal("1,1,350", rows["or_and_any_order"]);
            Assert.Equal("0,0,60", rows["too_fast"]);
            Assert.Equal("1,0,12000", rows["too_slow"]);
        }

        [Fact]
        public void EtlFileIsReadThroughTheEtwSource()
        {
            var log = Run("-etl", WriteFile("trace.etl", string.Join("\n", CompleteFlow(0).Select(EtwLine))));

            Assert.Contains("elapsedMilliseconds:400, From:100 to:10000 -> Trigger PRINEREL", log);
            // The default log level hides Info lines.
            Assert.DoesNotContain("ParseEventCheck: No overrided Event for", log);
        }

        [Fact]
        public void RealtimeRunEndsOnEnterWhenNoFurtherEventArrives()
        {
            var logPath = Path.Combine(m_Folder, "BTAnalyzer.log");
            string ReadLog()
            {
                using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
            WriteFile("events.jsonl", EtwLine(Event("Create_Connection", 0)) + "\n");
            var log = Run(process =>
            {
                // Once the event is handled, Enter stops the run while the session stays quiet.
                LiveHost.WaitFor(() => File.Exists(logPath) &&
                    ReadLog().Contains("ParseEventCheck: No overrided Event for Create_Connection"), 30);
                process.StandardInput.WriteLine();
            }, "-loglvl", "INFO");

            Assert.Contains("ParseEventCheck: No overrided Event for Create_Connection", log);
            Assert.Contains("EtwStart: Exit", log);
        }

        [Fact]
        public void FirstEventMidFlowStartsTheFlowAfresh()
        {
            // Create_Connection again after Encryption_Change: the new flow needs its own Encryption_Change.
            var log = Run("-json", WriteFile("events.json", new JArray(
                Event("Create_Connection", 0), Event("Connection_Complete", 150), Event("Encryption_Change", 250),
                Event("Create_Connection", 1000), Event("Connection_Complete", 1150),
                Event("Read_Remote_Version_Complete", 1250), Event("Encryption_Change", 1400)).ToString()));

            Assert.Contains("elapsedMilliseconds:400, From:100 to:10000 -> Trigger PRINEREL", log);
            Assert.Equal(1, Count(log, "Trigger PRINEREL"));
        }

        [Fact]
        public void StepTimeoutCountsFromTheStepNotFromADiscardedEvent()
        {
            // A copy of the program whose flow allows Encryption_Change out of order, so it is discarded.
            foreach (var file in new[] { "BTAnalyzer.dll", "BTAnalyzer.deps.json", "BTAnalyzer.runtimeconfig.json", "Newtonsoft.Json.dll",
                         "RestSharp.dll", "Microsoft.Diagnostics.Tracing.TraceEvent.dll", "Windows.Devices.dll", "filter_override.json", "BTEventConfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(m_Folder, file));
            var flow = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BT_Analyzer.json")));
            flow["Analyzers"]["AnalyzersGroup"][0]["AnalyzerEvents"] = JArray.Parse(
                "[{Event:'Create_Connection',NextEventTimeout:5000},{Event:'Connection_Complete'},{Event:'Encryption_Change',NotInOrderAllowed:'true'}]");
            WriteFile("BT_Analyzer.json", flow.ToString());
            m_Program = m_Folder;

            // The discarded event 4 s into the 5 s step does not restart the step's timeout.
            var log = Run("-json", WriteFile("events.json", new JArray(
                Event("Create_Connection", 0), Event("Encryption_Change", 4000), Event("Connection_Complete", 6500)).ToString()));

            Assert.Contains("Out of Order Event, Allow Event Defined - Discard it", log);
            Assert.Contains("elapsedMilliseconds:6500, From:100 to:10000 -> Trigger PRINEREL", log);
        }

        [Fact]
        public void TextFileIsReadOneEventPerLine()
        {
            var log = Run("-txt", WriteFile("events.txt",
                string.Join("\n", CompleteFlow(0).Select(e => e.ToString(Newtonsoft.Json.Formatting.None)))));

            Assert.Contains("elapsedMilliseconds:400, From:100 to:10000 -> Trigger PRINEREL", log);
        }

        [Fact]
        public void MissingJsonFileIsLoggedAsAnError()
        {
            var log = Run("-json", Path.Combine(m_Folder, "missing.json"));

            Assert.Contains("HandleJsonFile Exception: System.IO.FileNotFoundException", log);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(m_Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
