/*
 * Keeps a record for each debug data folder it hears about, pairs it with a DevTrace folder of
 * firmware artifacts, and runs the parser factory's contexts over that folder on request. A
 * DevTrace folder comes from one of three sources: a download for the hardware and build tag the
 * device reports, files a user hands in through SetDevTraceFiles, or a download keyed on software
 * info read from a dump inside the folder. The records live in a static bag shared by every
 * instance and are written in full as JSON to a db file after each change, then reloaded on
 * startup. The last automatic and manual DevTrace data and the next record index belong to each
 * instance. Most handlers that change state lock on the instance before they do so.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Artifactory.Core.API.Factory;
using Artifactory.Core.API.Service.Data.ReturnData;
using Artifactory.Core.API.Service.WiFi;
using Logger.Core.Log;
using NicIdentification.Api;
using NicIdentification.Api.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WiFi.Core.Api.Service.Info;
using WiFi.Core.Api.Service.Info.Data;
using WiFi.Core.Imp.Service.Info;
using Dorvadex.DebugData.Parser.Core.Api.Context;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;
using Dorvadex.DebugData.Parser.Core.Api.Factory;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Data.Fw;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory.Data;
using Prinerel.Data;
using Prinerel.Data.FileSystem;
using Prinerel.Data.Logger;
using Prinerel.Data.Message.Generic;
using Prinerel.Data.Notification;
using NicIdentification.Imp;
using Types.Extensions.Collections;
using Evdaren.Data.Software;

namespace DebugData.Parser.Service
{
    /// <summary>
    /// Event handlers and endpoints are reached through the attributes on its methods. Parse
    /// results are reported back as notifications published on the "ws" channel.
    /// </summary>
    [ServiceBinding("ValvoTixParserService")]
    internal class ValvoTixParserService : IWtfService, IDisposable
    {
        /// <summary>
        /// Guards the one-time static initialization when several instances are constructed at the
        /// same time.
        /// </summary>
        private static readonly object InitSyncObj = new object();

        /// <summary>
        /// Full path of "parser.db" inside the Prinerel db directory. Together with the artifacts
        /// path, a null value here is the sign that static data has not been loaded yet.
        /// </summary>
        private static string ParsingServiceDbFilePath = null;
        /// <summary>
        /// Holds one ParsingDbData per received debug folder. Index orders the records, and
        /// ContextIds lists the parser contexts already parsed for that folder. Lookups by
        /// DebugFolder use FirstOrDefault, so when a folder appears twice the earlier record wins.
        /// </summary>
        private static ConcurrentBag<ParsingDbData> CachedDebugDataParserContexts = null;

        /// <summary>
        /// Prinerel temp directory. Downloads are placed here, and SetDevTraceFiles resolves the
        /// file names it receives against it.
        /// </summary>
        private static string ArtifactsDestinationFolderPath = null;

        private readonly IDebugDataParserFactory m_DataParserFactory;
        private readonly Lazy<INicIdentifier> m_LazyNicIdentifier;
        private readonly IArtifactoryServiceFactory m_ArtifactoryServiceFactory;
        private readonly IWiFiInfoService m_WiFiInfoService;

        private IServiceContext m_ServiceContext;
        /// <summary>
        /// Result of the last successful automatic download. The hardware info and build tag are
        /// kept so the same firmware is not fetched again on the next device init.
        /// </summary>
        private (HwInfo hwInfo, string fwSha1, FwParsingData fwHwParsingData)? m_LastAutoFwParsingData;
        /// <summary>
        /// DevTrace folder set by hand, which takes precedence over the automatic one. Its hardware
        /// info and build tag are copied from the automatic data when it is set, so both can be
        /// null.
        /// </summary>
        private (HwInfo hwInfo, string fwSha1, FwParsingData fwParsingData)? m_LastManualFwParsingData;
        /// <summary>
        /// Next Index to give a new record. The constructor starts it one past the highest cached
        /// index, and it is reset to 0 when debug data is cleared.
        /// </summary>
        private int m_Index;

        /// <summary>
        /// Wires up the concrete dependencies. The NIC identifier is created lazily, so it is only
        /// built when the first download happens.
        /// </summary>
        internal ValvoTixParserService() : this(

            new DebugDataParserFactory(),
            new Lazy<INicIdentifier>(NicIdentifier.CreateNewNicIdentifier),
            ArtifactoryServiceFactory.CreateNew(),
            WiFiInfoService.CreateNew(),
            PrinerelFileSystemService.GetFileSystemService())
        {
        }

        /// <summary>
        /// The file system service is used only to load the static paths and cache and is not
        /// stored afterwards.
        /// </summary>
        internal ValvoTixParserService(

            IDebugDataParserFactory dataParserFactory,
            Lazy<INicIdentifier>   lazyNicIdentifier,
            IArtifactoryServiceFactory   artifactoryServiceFactory,
            IWiFiInfoService wiFiInfoService,
            IPrinerelFileSystemService prinerelFileSystemService, 
            bool forceInit = false)
        {
            lock (InitSyncObj)
            {
                // The paths and the cache are static and shared by every instance, so only the
                // first instance loads them from disk. forceInit makes this instance reload them,
                // replacing whatever earlier instances loaded.
                if (forceInit || (ParsingServiceDbFilePath == null && ArtifactsDestinationFolderPath == null))
                    InitData(prinerelFileSystemService);
            }

            m_DataParserFactory = dataParserFactory;
            m_LazyNicIdentifier = lazyNicIdentifier;
            m_ArtifactoryServiceFactory = artifactoryServiceFactory;
            m_WiFiInfoService = wiFiInfoService;

            // Continues numbering after the loaded records. For example, cached indexes 0, 3 and 4
            // give 5, and an empty cache gives 0.
            m_Index = CachedDebugDataParserContexts.Count == 0 ? 0 : CachedDebugDataParserContexts.Max(data => data.Index) + 1;
        }

        /// <summary>
        /// Holds nothing to release. Parser contexts are disposed one by one inside
        /// ParseDebugDataDirectory.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Every later use of the context goes through ?., so events that arrive before binding
        /// skip logging and publishing instead of throwing.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            // Forwards output from LoggerHost, which the parser libraries may use, to this
            // service's logger.
            LoggerHost.AddLogListener(PrinerelLoggerProxy.GetLogListener(serviceContext.Logger));
        }

        /// <summary>
        /// Creates and saves a record for a newly collected debug folder. It does not parse the
        /// folder.
        /// </summary>
        [SubscribeChannel("debug_folder_created")]
        internal void OnDebugDataDirectoryCollected(string debugDataFolder)
        {
            lock (this)
            {
                // An empty folder name is ignored before an index is used up or anything is saved.
                if (string.IsNullOrEmpty(debugDataFolder)) return;

                m_ServiceContext?.Logger.Debug($"Received new debug data folder: {debugDataFolder}.");

                // The DevTrace folder is picked in this order: manual, then automatic, then the
                // last dump-based download. For example, with no manual folder but a completed
                // device-init download, the automatic folder is used.
                var cachedDebugDataParserContextData = new ParsingDbData
                {
                    Index = m_Index++,
                    DebugFolder = debugDataFolder,
                    ContextIds = new List<long>(),
                    DevTraceFolder = m_LastManualFwParsingData?.fwParsingData.DevTraceDirectoryInfo.FullName ?? m_LastAutoFwParsingData?.fwHwParsingData.DevTraceDirectoryInfo.FullName ?? _lastDownloadedDevTraceDir
                };

                // If none of those sources is known, software info is read from a dump in the
                // folder and artifacts are downloaded for it. If that fails, the record keeps an
                // empty DevTrace folder.
                if (string.IsNullOrEmpty(cachedDebugDataParserContextData.DevTraceFolder))
                {
                    cachedDebugDataParserContextData.DevTraceFolder = SetDevTraceFromDump(debugDataFolder);
                }

                CachedDebugDataParserContexts.Add(cachedDebugDataParserContextData);

                SaveCachedDebugDataParserContextsToDb();
            }
        }

        /// <summary>
        /// Runs on device init and downloads DevTrace for the reported hardware and firmware build
        /// tag.
        /// </summary>
        [SubscribeChannel("/device/init")]
        internal void OnDeviceInitialized(JObject args = null)
        {
            lock (this)
            {
                try
                {
                    var hwInfo = m_WiFiInfoService.GetHwInfo();
                    var fwSha1 = m_WiFiInfoService.GetFwBuildTag();

                    // Downloads only the first time, or when the hardware info or build tag
                    // differs from the last successful automatic download.
                    if (m_LastAutoFwParsingData == null || (m_LastAutoFwParsingData.Value.hwInfo != hwInfo ||
                                                            m_LastAutoFwParsingData.Value.fwSha1 != fwSha1))
                    {
                        m_ServiceContext?.Logger.Info($"Downloading DevTrace for Wifi fw {fwSha1}.");
                        // A failed download leaves the previous automatic data in place, so the
                        // next device init tries again.
                        var downLoadResult = DownLoadArtifacts((hwInfo, fwSha1));
                        if (downLoadResult.HasPassed)
                        {
                            // This is recorded only after a download succeeds, and only records
                            // created from now on pick it up.
                            m_LastAutoFwParsingData = (hwInfo, fwSha1,
                                fwHwParsingData: new FwParsingData
                                {
                                    DevTraceDirectoryInfo = downLoadResult.DownLoadDirectory
                                });

                            m_ServiceContext?.Logger.Info($"Successfully downloaded DevTrace for Wifi fw {fwSha1}, download directory {downLoadResult.DownLoadDirectory.FullName}");
                        }
                        else
                        {
                            m_ServiceContext?.Logger.Error($"Failed downloading DevTrace for Wifi fw {fwSha1}, error message {downLoadResult.ErrorMessage}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so the subscription keeps working.
                    m_ServiceContext?.Logger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Drops every record and restarts numbering at 0.
        /// </summary>
        [SubscribeChannel("debug_data_cleared")]
        internal void OnDebugDataCleared(JObject args)
        {
            lock (this)
            {
                m_ServiceContext?.Logger.Info("Clearing CachedDebugDataParserContexts.");
                // Manual and automatic DevTrace data are left as they are, and no folders are
                // deleted.
                CachedDebugDataParserContexts.Clear();
                m_Index = 0;
                SaveCachedDebugDataParserContextsToDb();
                m_ServiceContext?.Logger.Info("Successfully cleared CachedDebugDataParserContexts.");
            }
        }

        /// <summary>
        /// Does not take the lock. It reads the shared bag directly.
        /// </summary>
        [ServiceEndPointUrl("FindDevTrace")]
        internal OperationReturnDataGeneric<string> FindDevTrace(string debugDataFolder)
        {
            var cachedDebugDataParserContextData = CachedDebugDataParserContexts.FirstOrDefault(data => data.DebugFolder == debugDataFolder);
            if (cachedDebugDataParserContextData != null)
            {
                // Succeeds only while the recorded folder still exists on disk. An empty DevTrace
                // path fails this check.
                if (Directory.Exists(cachedDebugDataParserContextData.DevTraceFolder))
                {
                    return new OperationReturnDataGeneric<string>
                    {
                        Result = true,
                        Data = cachedDebugDataParserContextData.DevTraceFolder,
                    };
                }
            }

            return new OperationReturnDataGeneric<string>
            {
                Result = false,
                Message = $"Could not find DevTrace for {debugDataFolder} folder."
            };
        }

        /// <summary>
        /// Parsing runs on the thread pool. Errors are reported through the log and an error
        /// notification, so the returned task does not fault.
        /// </summary>
        [ServiceEndPointUrl("ParseDebugDataDirectory")]
        internal Task ParseDebugDataDirectory(ParseDebugDirectoryContext context)
        {
            // The whole body sits inside try, so an exception in any step stops the remaining
            // contexts. Contexts already saved stay recorded.
            return Task.Run(() =>
            {
                try
                {
                    var cachedDebugDataParserContextData = CachedDebugDataParserContexts.FirstOrDefault(data => data.DebugFolder == context.DebugDataFolder);
                    // The folder's recorded DevTrace folder is used for WiFi firmware parsing.
                    var debugDataDirParsingData = new DirectoryParsingData
                    {
                        DataDirectoryInfo = new DirectoryInfo(context.DebugDataFolder),
                        WiFiFwParsingData = new FwParsingData
                        {
                            DevTraceDirectoryInfo = new DirectoryInfo(cachedDebugDataParserContextData.DevTraceFolder)
                        }
                    };

                    // Unless the request is WiFi only, the same DevTrace folder is also used for
                    // Top firmware.
                    if (!context.IsWifiOnly)
                    {
                        debugDataDirParsingData.TopFwParsingData = new FwParsingData
                        {
                            DevTraceDirectoryInfo = new DirectoryInfo(cachedDebugDataParserContextData.DevTraceFolder)
                        };
                    }

                    var debugDataParserContexts = m_DataParserFactory.GetDebugDataDirectoryContexts(debugDataDirParsingData);

                    var allResults = new List<IFileParsingResult>();
                    foreach (var debugDataParserContext in debugDataParserContexts)
                    {

                        // Skips a context when its id is already held by a record whose index is
                        // less than or equal to this one's. For example, this record at index 2
                        // with the id held by index 1 gives 2 >= 1, so it is skipped. Reparsing
                        // the same folder also skips contexts it already recorded, because the
                        // indexes are equal. If the id is held only by a later record, such as
                        // index 5, the context is parsed again.
                        var otherCachedDebugDataParserContextData =
                            CachedDebugDataParserContexts.FirstOrDefault(data => data.ContextIds.Contains(debugDataParserContext.ContextIdentifier));
                        if (otherCachedDebugDataParserContextData != null &&
                            cachedDebugDataParserContextData.Index >= otherCachedDebugDataParserContextData.Index)
                        {
                            // A skipped context is still disposed before moving on.
                            debugDataParserContext.Dispose();
                            continue;
                        }

                        // Disposes the context once its directory has been parsed and saved.
                        using (debugDataParserContext)
                        {
                            var directoryParsingResult = debugDataParserContext.DataDirectoryParser.ParseDebugData();
                            foreach (var fileParsingResult in directoryParsingResult.FilesParsingResults)
                            {
                                m_ServiceContext?.Logger.Info(
                                    fileParsingResult.HasPassed ? $"File path {fileParsingResult.FilePath}" : $"File failed, message {fileParsingResult.Message}");
                            }

                            allResults.AddRange(directoryParsingResult.FilesParsingResults);

                            // The context id is recorded and the db is saved after each context,
                            // so progress survives if a later context throws.
                            SaveDebugDataContextToDb(debugDataDirParsingData, debugDataParserContext);
                        }
                    }

                    // Sends one info notification for each passed file that has a path. Failed
                    // files are only logged.
                    foreach (var debugFolderData in allResults.Where(res => res.HasPassed).Select(res =>res.FilePath))
                    {
                        if (string.IsNullOrEmpty(debugFolderData)) continue;
                        PublishNotification(NotificationType.Info, debugFolderData);
                    }

                    // Sent only after every context has finished without an exception.
                    PublishNotification(NotificationType.Success, $"Successfully parsed {context.DebugDataFolder} directory.");
                }
                catch (Exception ex)
                {
                    // The exception is logged in full, but the notification carries only the
                    // folder name.
                    m_ServiceContext?.Logger.Error(ex.ToString());
                    PublishNotification(NotificationType.Error, $"Failed to parsed {context.DebugDataFolder} directory.");
                }
            });
        }

        /// <summary>
        /// Result is always true. Data is true only when a record exists for the folder and has at
        /// least one context id recorded.
        /// </summary>
        [ServiceEndPointUrl("HasDebugFolderParsed")]
        internal OperationReturnDataGeneric<bool> HasDebugFolderParsed(string debugDataFolder)
        {
            var cachedDebugDataParserContextData = CachedDebugDataParserContexts.FirstOrDefault(data => data.DebugFolder == debugDataFolder);
            return new OperationReturnDataGeneric<bool>
            {
                Result = true,
                Data = cachedDebugDataParserContextData != null && cachedDebugDataParserContextData.ContextIds.Any()
            };
        }

        /// <summary>
        /// Takes file names relative to the artifacts temp folder and moves them into a new
        /// subfolder, which becomes the manual DevTrace folder. It returns that subfolder's path.
        /// </summary>
        [ServiceEndPointUrl("SetDevTraceFiles")]
        internal OperationReturnDataGeneric<string> SetDevTraceFiles(List<string> files)
        {
            // An empty list is rejected before the lock is taken and before any folder is created.
            if (!files.Any())
            {
                return new OperationReturnDataGeneric<string>
                {
                    Result = false,
                    Data = string.Empty,
                    Message = "files is and empty list."
                };
            }

            lock (this)
            {
                // A new GUID-named subfolder on each call keeps separate file sets from colliding.
                var destinationFolder = Path.Combine(ArtifactsDestinationFolderPath, Guid.NewGuid().ToString());

                // Each name must still resolve inside both the temp folder and the new subfolder
                // once combined. Rooted names and names whose ".." segments climb out are
                // therefore rejected. For example, "x/../a.elf" passes, while "../a.elf" resolves
                // above the subfolder and fails.
                var invalidFile = files.FirstOrDefault(file =>
                    string.IsNullOrEmpty(file) ||
                    !IsPathInsideFolder(ArtifactsDestinationFolderPath, Path.Combine(ArtifactsDestinationFolderPath, file)) ||
                    !IsPathInsideFolder(destinationFolder, Path.Combine(destinationFolder, file)));
                // A null entry makes FirstOrDefault return null, which looks the same as "no
                // invalid file", so the second check catches it. The message then shows a blank
                // name.
                if (invalidFile != null || files.Any(string.IsNullOrEmpty))
                {
                    return new OperationReturnDataGeneric<string>
                    {
                        Result = false,
                        Data = string.Empty,
                        Message = $"File {invalidFile} is not located in {ArtifactsDestinationFolderPath}."
                    };
                }

                // Created only after every name has passed validation, so a rejected call leaves
                // nothing on disk.
                Directory.CreateDirectory(destinationFolder);

                files.ForEach(file =>
                {
                    File.Move(Path.Combine(ArtifactsDestinationFolderPath, file), Path.Combine(destinationFolder, file));
                });

                // Must be captured before clearing, because clearing deletes the old manual folder
                // and nulls the field. The captured path is used to find the records to repoint.
                var updateCacheDirectoryInfo = m_LastManualFwParsingData?.fwParsingData.DevTraceDirectoryInfo;
                ClearManualDevTraceDataInternal();

                // Hardware info and build tag are taken from the automatic data. They are null if
                // no automatic download has succeeded.
                m_LastManualFwParsingData =
                    (m_LastAutoFwParsingData?.hwInfo, m_LastAutoFwParsingData?.fwSha1, new FwParsingData
                    {
                        DevTraceDirectoryInfo = new DirectoryInfo(destinationFolder)
                    });

                // Records that pointed to the old manual folder move to the new one. If there was
                // no old manual folder, records with no parsed contexts get the new folder.
                UpdateCachedDebugDataParserContextsFromManualFwParsingData(updateCacheDirectoryInfo);
                SaveCachedDebugDataParserContextsToDb();

                return new OperationReturnDataGeneric<string>
                {
                    Result = true,
                    Data = destinationFolder,
                    Message = $"Successfully saved all files to {destinationFolder}."
                };
            }
        }

        /// <summary>
        /// Deletes the manual DevTrace folder and falls back to the automatic one.
        /// </summary>
        [ServiceEndPointUrl("ClearManualDevTraceData")]
        internal OperationReturnDataGeneric<bool> ClearManualDevTraceData()
        {
            lock (this)
            {
                // Has to run before clearing, because it reads the manual folder path to find
                // which records to repoint.
                UpdateCachedDebugDataParserContextsFromAutoFwParsingData();
                ClearManualDevTraceDataInternal();
                SaveCachedDebugDataParserContextsToDb();
                return new OperationReturnDataGeneric<bool>
                {
                    Result = true,
                    Data = true,
                    Message = "Successfully cleared manual dev trace data."
                };
            }
        }

        /// <summary>
        /// Repoints records from the manual folder to the automatic one, but only when both exist.
        /// Without automatic data, records keep the path of the manual folder that is about to be
        /// deleted.
        /// </summary>
        private void UpdateCachedDebugDataParserContextsFromAutoFwParsingData()
        {
            if (m_LastAutoFwParsingData != null && m_LastManualFwParsingData != null)
            {
                var oldDirectoryInfo = m_LastManualFwParsingData.Value.fwParsingData.DevTraceDirectoryInfo;

                foreach (var data in CachedDebugDataParserContexts)
                {
                    if (data.DevTraceFolder != oldDirectoryInfo.FullName) continue;
                    data.DevTraceFolder = m_LastAutoFwParsingData.Value.fwHwParsingData.DevTraceDirectoryInfo.FullName;
                }
            }
        }

        /// <summary>
        /// Handles three cases. With neither a previous folder nor manual data it does nothing.
        /// With both, it replaces the previous folder's path. With only manual data, it fills in
        /// unparsed records. A previous folder with no manual data also changes nothing.
        /// </summary>
        private void UpdateCachedDebugDataParserContextsFromManualFwParsingData(DirectoryInfo directoryInfo)
        {
            if (directoryInfo == null && m_LastManualFwParsingData == null) return;

            // Exact string match on the full path. Records from other sources are not touched.
            if (directoryInfo != null && m_LastManualFwParsingData != null)
            {
                foreach (var data in CachedDebugDataParserContexts)
                {
                    if (data.DevTraceFolder != directoryInfo.FullName) continue;
                    data.DevTraceFolder = m_LastManualFwParsingData.Value.fwParsingData.DevTraceDirectoryInfo.FullName;
                }

                return;
            }

            // Records that already hold context ids keep their DevTrace folder.
            if (directoryInfo == null && m_LastManualFwParsingData != null)
            {
                foreach (var data in CachedDebugDataParserContexts)
                {
                    if (data.ContextIds.Any()) continue;
                    data.DevTraceFolder = m_LastManualFwParsingData.Value.fwParsingData.DevTraceDirectoryInfo.FullName;
                }
            }
        }

        /// <summary>
        /// Reports whether path, after full-path normalization, lies strictly under folder.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            // Ends the folder with exactly one separator, so a folder such as "C:\tmp" does not
            // match the sibling "C:\tmp2\a".
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // The ordinal comparison is case-sensitive, so a path that differs only in letter case
            // is treated as outside the folder.
            return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
        }

        /// <summary>
        /// Deletes the manual folder recursively when it exists, then forgets it. If the folder is
        /// already gone, it only clears the field.
        /// </summary>
        private void ClearManualDevTraceDataInternal()
        {
            if (m_LastManualFwParsingData == null) return;

            // DirectoryInfo.Exists reflects the state when it was last read, which for this object
            // is when it was created or first queried.
            if (m_LastManualFwParsingData.Value.fwParsingData.DevTraceDirectoryInfo.Exists)
            {
                m_LastManualFwParsingData?.fwParsingData.DevTraceDirectoryInfo.Delete(true);
            }

            m_LastManualFwParsingData = null;
        }

        /// <summary>
        /// Finds the record by the DirectoryInfo.FullName of the parsed folder and adds the context
        /// id to it once.
        /// </summary>
        private void SaveDebugDataContextToDb(DirectoryParsingData directoryParsingData, IDebugDataParserContext debugDataParserContext)
        {
            var cachedDebugDataParserContextData =
                CachedDebugDataParserContexts.FirstOrDefault(data => data.DebugFolder == directoryParsingData.DataDirectoryInfo.FullName);
            // Duplicate ids are not added, so reparsing leaves ContextIds unchanged.
            if (!cachedDebugDataParserContextData.ContextIds.Contains(debugDataParserContext.ContextIdentifier))
                cachedDebugDataParserContextData.ContextIds.Add(debugDataParserContext.ContextIdentifier);
            SaveCachedDebugDataParserContextsToDb();
        }

        /// <summary>
        /// Rewrites the whole db as a JSON array of the current records. Failures are only logged,
        /// and the in-memory cache keeps its changes.
        /// </summary>
        private void SaveCachedDebugDataParserContextsToDb()
        {
            try
            {
                m_ServiceContext?.Logger.Info($"Saving CachedDebugDataParserContexts to {ParsingServiceDbFilePath}.");
                // FileMode.Create truncates any existing file, so the file always holds just the
                // latest snapshot.
                using (var stream = new FileStream(ParsingServiceDbFilePath,
                    FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream))
                {
                    // ToList takes a snapshot, so adds made during serialization are not written
                    // in this save.
                    writer.Write(JsonConvert.SerializeObject(CachedDebugDataParserContexts.ToList()));
                    m_ServiceContext?.Logger.Info($"Successfully saved CachedDebugDataParserContexts to {ParsingServiceDbFilePath}.");
                }
            }
            catch (Exception e)
            {
                // Error is logged only, never rethrown.
                m_ServiceContext?.Logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Folder from the last dump-based download, used as the final fallback for later records.
        /// It is reset to empty when such a download fails.
        /// </summary>
        private string _lastDownloadedDevTraceDir = string.Empty;
        /// <summary>
        /// Builds a hardware description from a dump's software info and downloads the matching
        /// artifacts. It returns the download folder, or an empty string.
        /// </summary>
        private string SetDevTraceFromDump(string dumpDir)
        {
            // If no software info is found, nothing is downloaded and the cached fallback is left
            // alone.
            var dumpSwInfo = m_DataParserFactory.GetYoyoDumpSwInfoFromDir(new DirectoryInfo(dumpDir));
            if (dumpSwInfo == null) return string.Empty;

            var sha1 = dumpSwInfo.BuildTag;
            // Packs the dump fields into the same MacInfo and PhyInfo tuples that
            // DownLoadArtifacts unpacks.
            var hwInfo = new HwInfo
            {
                MacInfo = (dumpSwInfo.HwType, dumpSwInfo.HwStep, dumpSwInfo.PhyJacket),
                PhyInfo = (dumpSwInfo.RfIdType, dumpSwInfo.RfIdStep, dumpSwInfo.PhyCdb),
            };

            var downLoadResult = DownLoadArtifacts((hwInfo, sha1));
            // A failed download with no directory produces an empty string, both as the return
            // value and in the cache.
            return _lastDownloadedDevTraceDir = downLoadResult.DownLoadDirectory?.FullName ?? string.Empty;
        }

        /// <summary>
        /// Translates raw hardware ids into tokens and steps through the NIC identifier, then
        /// requests YAML and ELF files, without .h files, into the temp folder. The WiFi
        /// artifactory service is tried first.
        /// </summary>
        private IArtifactoryServiceReturnData DownLoadArtifacts((HwInfo hwInfo, string fwSha1) tuple)
        {
            var wifiArtifactoryService =
                m_ArtifactoryServiceFactory.GetWifiArtifactoryService();

            // The first access creates the NIC identifier.
            var nicIdentifier = m_LazyNicIdentifier.Value;

            var (hwType, hwStep, isJacket) = tuple.hwInfo.MacInfo;
            var (rfIdType, rfIdStep, isCdb) = tuple.hwInfo.PhyInfo;

            var downLoadData = new Artifactory.Core.API.Service.Data.WiFi.WiFiArtifactoryDownLoadData
            {
                BuildSha1 = tuple.fwSha1,
                HwToken = nicIdentifier.FindHwName(hwType, isJacket),
                PhyToken = nicIdentifier.FindRfName(rfIdType, isCdb),
                HwStep = nicIdentifier.FindStepMac(new BuildMetadata { HwType = hwType, HwStep = hwStep }),
                PhyStep = nicIdentifier.FindStepPhy(new BuildMetadata { HwType = hwType, RfStep = rfIdStep }),
                UseYamlFile = true,
                UseElfFiles = true,
                UseHFiles = false,
                DestinationFolder = ArtifactsDestinationFolderPath
            };

            // Returns the last result tried, so on a double failure the caller sees the fallback
            // service's error.
            var res = wifiArtifactoryService.DownLoadArtifacts(downLoadData);
            if (res.HasPassed)
            {
                m_ServiceContext?.Logger.Info($"Download path {res.DownLoadDirectory.FullName}");
            }
            else
            {
                // Retries the identical request with the Fseq artifactory service.
                res = m_ArtifactoryServiceFactory.GetFseqArtifactoryService().DownLoadArtifacts(downLoadData);
                if (res.HasPassed)
                {
                    m_ServiceContext?.Logger.Info($"Download path {res.DownLoadDirectory.FullName}");
                }
                else
                {
                    m_ServiceContext?.Logger.Error($"Download failed, message {res.ErrorMessage}");
                }
            }

            return res;
        }

        /// <summary>
        /// Sets the static db path, loads or starts the record cache, and sets the artifacts path.
        /// </summary>
        private void InitData(IPrinerelFileSystemService prinerelFileSystemService)
        {
            ParsingServiceDbFilePath = Path.Combine(prinerelFileSystemService.GetPrinerelDbDirectory(), "parser.db");

            // A missing db directory means there is nothing to load, so the directory is created
            // and the cache starts empty.
            if (!Directory.Exists(prinerelFileSystemService.GetPrinerelDbDirectory()))
            {
                Directory.CreateDirectory(prinerelFileSystemService.GetPrinerelDbDirectory());
                CachedDebugDataParserContexts = new ConcurrentBag<ParsingDbData>();
            }
            else
            {
                // With no db file, the cache also starts empty.
                if (File.Exists(ParsingServiceDbFilePath))
                {
                    try
                    {
                        using (var stream = new FileStream(ParsingServiceDbFilePath,
                            FileMode.Open, FileAccess.Read))
                        using (var reader = new StreamReader(stream))
                        {
                            var cachedParsingContexts = JsonConvert.DeserializeObject<List<ParsingDbData>>(reader.ReadToEnd());

                            CachedDebugDataParserContexts = new ConcurrentBag<ParsingDbData>();
                            foreach (var cachedParsingContext in cachedParsingContexts)
                            {
                                // Records whose debug folder no longer exists are dropped on load.
                                if (!Directory.Exists(cachedParsingContext.DebugFolder)) continue;
                                CachedDebugDataParserContexts.Add(cachedParsingContext);
                            }
                        }
                        // Writes the pruned list back. No service context is bound yet, so this
                        // save produces no log messages.
                        SaveCachedDebugDataParserContextsToDb();
                    }
                    catch
                    {
                        // An unreadable or malformed db leaves an empty cache. The file stays as
                        // it is until the next save overwrites it.
                        CachedDebugDataParserContexts = new ConcurrentBag<ParsingDbData>();
                    }
                }
                else
                    CachedDebugDataParserContexts = new ConcurrentBag<ParsingDbData>();
            }

            // Set last. Before this point ArtifactsDestinationFolderPath stays null if the db
            // steps throw past their catch.
            ArtifactsDestinationFolderPath = prinerelFileSystemService.GetPrinerelTempDirectory();
        }

        /// <summary>
        /// Publishes on the "ws" channel with a fixed message tag. It does nothing before the
        /// service is bound.
        /// </summary>
        private void PublishNotification(NotificationType  notificationType, string notificationData)
        {
            m_ServiceContext?.Publisher.PublishEvent(new PublishEventData<PrinerelNotificationChannelData>
            {
                EventChannelName = "ws",
                Data = new PrinerelNotificationChannelData
                {
                    Data = new PrinerelNotificationData
                    {
                        NotificationType = notificationType.ToString(),
                        NotificationData = notificationData,
                        NotificationMessage = "ValvoTixParserService_Notification"
                    }
                },
            });
        }
    }
}
