/*
 * Runs an ETW session on a background task and hands control to a subclass that supplies the
 * session, the processing loop and extra cleanup. Start waits until the task signals that every
 * distinct provider has been enabled, or rethrows the task's exception. The task builds the
 * session through CreateTraceEventSession, enables each provider by GUID or registers its custom
 * manifest, starts a periodic flush timer and calls ProcessData. When ProcessData returns true,
 * the session and source are torn down and built again, for at most ten passes in all. Start, Stop
 * and Dispose all lock on the instance, and OnDisposing runs before the source and session are
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;

namespace Etw.Core.DataCollector.EtwApiImp.Base
{
    internal abstract class DataCollectorBase: IDisposable
    {
        /// <summary>
        /// Number of passes the start loop makes, counting both failed attempts and ProcessData
        /// runs that ask for a fresh session.
        /// </summary>
        private static readonly int NumOfRetries = 10;

        /// <summary>
        /// Set by the collecting task once the providers are enabled; Start waits on it, and Stop
        /// and the rebuild path reset it.
        /// </summary>
        private readonly ManualResetEventSlim _startManualResetEventSlim;
        private bool _isStarted;
        /// <summary>
        /// Timer that does not repeat on its own (AutoReset false); the elapsed handler rearms it
        /// after each flush, so one flush ends before the next interval starts.
        /// </summary>
        private readonly System.Timers.Timer _bufferFlushTimer;

        protected readonly GenericDataConfiguration GenericDataConfiguration;
        
        protected Microsoft.Diagnostics.Tracing.Session.TraceEventSession TraceEventSession;
        protected ETWTraceEventSource EtwTraceEventSource;

        /// <summary>
        /// Parser for custom-manifest providers; if a subclass has already created it for the
        /// current source, the start loop reuses it.
        /// </summary>
        protected DynamicTraceEventParser DynamicTraceEventParser;

        protected abstract void CreateTraceEventSession();
        protected abstract bool ProcessData();
        protected abstract void OnDisposing();

        protected DataCollectorBase(GenericDataConfiguration genericDataConfiguration)
        {
            // Validation runs before any field is set. On failure Dispose finds _isStarted false
            // and returns without touching the unset fields, and then the exception is thrown.
            var ex = ValidateDataAndReturnExceptionIfError(genericDataConfiguration);
            if (ex != null)
            {
                Dispose();
                throw ex;
            }

            GenericDataConfiguration = genericDataConfiguration;
            _startManualResetEventSlim = new ManualResetEventSlim();
            _isStarted = false;
            // The interval comes from BufferFlushTime, and the timer stays off until the
            // collecting task has enabled the providers.
            _bufferFlushTimer = new System.Timers.Timer
                                {
                                    Interval = GenericDataConfiguration.SessionConfiguration.BufferFlushTime.TotalMilliseconds,
                                    AutoReset = false,
                                    Enabled = false
                                };
            
            _bufferFlushTimer.Elapsed += BufferFlushTimerOnElapsed;
        }

        ~DataCollectorBase()
        {
            // The finalizer runs with disposing false, so managed teardown is left to Dispose.
            Dispose(false);
        }

        protected void Start()
        {
            // The lock is held for the whole wait, so a concurrent Start, Stop or Dispose blocks
            // until this call finishes; a call after a successful start returns at once.
            lock(this)
            {
                if(_isStarted)
                {
                    return;
                }

                var task = Task.Run(StartCollectingInternal);
                // Polls every 500 ms, so an exception in the task surfaces here as its
                // AggregateException instead of being missed while Start waits on the event.
                while (!_startManualResetEventSlim.Wait(500))
                {
                    if (task.Exception != null)
                    {
                        _startManualResetEventSlim.Set();
                        throw task.Exception;
                    }
                }
                _isStarted = true;
            }

        }

        /// <summary>
        /// These attributes let the catch blocks below receive corrupted-state exceptions raised by
        /// the native session on .NET Framework, so they are retried or collected instead of ending
        /// the process.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private void StartCollectingInternal()
        {
            var retries = NumOfRetries;
            var exceptionsList = new List<Exception>();
            // A pass that throws records the exception and starts again, and a pass whose
            // ProcessData returns true rebuilds the session. Any other pass breaks out of the
            // loop.
            while (retries-->0)
            {
                try
                {
                    CreateTraceEventSession();
                    // Distinct depends on the configuration types' equality, so equal entries are
                    // handled only once.
                    foreach (var providerConfig in GenericDataConfiguration.ProvidersConfiguration.Distinct())
                    {
                        // Null ignore and enable lists become empty sequences, so the ToList calls
                        // below never see null.
                        var eventsToIgnore = providerConfig.EventsToIgnore ?? Enumerable.Empty<int>();
                        var eventIdsToEnable = providerConfig.EventIDsToEnable ?? Enumerable.Empty<int>();

                        // Configurations without a usable manifest file (not the custom type, an
                        // empty path, or a missing file) are enabled by GUID at Verbose level with
                        // their keywords.
                        if (!IsCustomManifestBasedConfig(providerConfig))
                        {
                            try
                            {
                                TraceEventSession.EnableProvider(providerConfig.ProviderId, TraceEventLevel.Verbose, providerConfig.ProviderKeyWords, new Microsoft.Diagnostics.Tracing.Session.TraceEventProviderOptions
                                                                                                                                                      {
                                                                                                                                                          EventIDsToDisable = eventsToIgnore.ToList(),
                                                                                                                                                          EventIDsToEnable = eventIdsToEnable.ToList()
                                                                                                                                                      });
                            }
                            catch(Exception ex)
                            {
                                // The error is kept and the remaining providers are still enabled.
                                // Because the list is cleared once all providers are handled, it
                                // survives only if a later step in the same pass throws.
                                exceptionsList.Add(ex);
                            }
                            continue;
                        }

                        if (DynamicTraceEventParser == null)
                        {
                            // The real-time collector makes it for each new EtwTraceEventSource;
                            // otherwise it is created once here.
                            DynamicTraceEventParser = new DynamicTraceEventParser(EtwTraceEventSource);
                        }
                        // The manifest is read from the file and validated, then registered with
                        // the source's dynamic parser; a validation error goes to the outer catch,
                        // and the pass is retried.
                        var customProviderManifest = new ProviderManifest((providerConfig as CustomManifestProviderConfiguration).ManifestFilePath);
                        customProviderManifest.ValidateManifest();
                        EtwTraceEventSource.Dynamic.AddDynamicProvider(customProviderManifest);
                        continue;
                    }

                    // Collection counts as started here, which releases Start before ProcessData
                    // begins to block.
                    _startManualResetEventSlim.Set();
                    exceptionsList.Clear();
                    _bufferFlushTimer?.Start();

                    // ProcessData blocks for the life of the session. On true, the timer is
                    // stopped, the start event is reset, and the session and source are disposed
                    // and set to null before the next pass.
                    if (ProcessData())
                    {
                        _bufferFlushTimer.Stop();
                        _startManualResetEventSlim.Reset();
                        DisposeTraceEventSession();
                        DisposeEtwTraceEventSource();
                        TraceEventSession = null;
                        EtwTraceEventSource = null;
                        continue;
                    }
                }
                catch(Exception ex)
                {
                    exceptionsList.Add(ex);
                    continue;
                }
                // Reached only when ProcessData returns false, which ends collection normally.
                break;
            }
            // The list is non-empty only when the final pass threw. After cleanup its exceptions
            // are thrown together, and Start sees them through the task while it is still waiting.
            if(exceptionsList.Any())
            {
                DisposeTraceEventSession();
                DisposeEtwTraceEventSource();
                TraceEventSession = null;
                EtwTraceEventSource = null;
                throw new AggregateException(exceptionsList);
            }
        }
        
        protected void Stop()
        {
            // The timer is stopped and disposed before the lock is taken, so no flush starts
            // against a session that is being torn down.
            using(_bufferFlushTimer)
            {
                _bufferFlushTimer.Stop();
            }

            lock (this)
            {
                // Dispose does work only while _isStarted is true, so it has to run before the
                // flag is cleared.
                Dispose();
                _isStarted = false;
                _startManualResetEventSlim.Reset();
            }
        }

        public void Dispose()
        {
            // Does nothing unless Start has completed, and the lock keeps it from running in the
            // middle of Start or Stop.
            lock (this)
            {
                if(!_isStarted)
                {
                    return;
                }
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only for a custom-manifest configuration whose path is non-empty and names a file
        /// that exists at the time of the call.
        /// </summary>
        protected bool IsCustomManifestBasedConfig(ProviderConfiguration providerConfiguration)
        {
            var customProviderConfiguration = providerConfiguration as CustomManifestProviderConfiguration;
            return customProviderConfiguration != null &&
                   !string.IsNullOrEmpty(customProviderConfiguration.ManifestFilePath) &&
                   File.Exists(customProviderConfiguration.ManifestFilePath);
        }
        
        private Exception ValidateDataAndReturnExceptionIfError(GenericDataConfiguration genericDataConfiguration)
        {
            if (genericDataConfiguration == null)
            {
                return new ArgumentException("genericDataConfiguration can not be null.");
            }
            if (genericDataConfiguration.ProvidersConfiguration == null)
            {
                return new ArgumentException("ProvidersConfiguration can not be null.");
            }
            if (!genericDataConfiguration.ProvidersConfiguration.Any())
            {
                return new ArgumentException("ProvidersConfiguration must have at least 1 valid provider Guid.");
            }
            return null;
        }

        /// <summary>
        /// Only the disposing path does any work, in this order: timer, subclass cleanup, source,
        /// session. The finalizer path releases nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bufferFlushTimer?.Dispose();
                OnDisposing();
                DisposeEtwTraceEventSource();
                DisposeTraceEventSession();
            }
        }

        private void DisposeTraceEventSession()
        {
            // The using block disposes the session after Stop(true) even if stopping throws; with
            // no session, both the stop and the dispose are skipped.
            using (TraceEventSession)
            {
                TraceEventSession?.Stop(true);
            }
        }

        private void DisposeEtwTraceEventSource()
        {
            using (EtwTraceEventSource)
            {
                EtwTraceEventSource?.StopProcessing();
            }
        }

        /// <summary>
        /// Any flush error is swallowed, and finally always rearms the timer, so periodic flushing
        /// continues after a failure.
        /// </summary>
        private void BufferFlushTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _bufferFlushTimer.Stop();
                TraceEventSession.Flush();
            }
            catch
            {
                // ignored
            }
            finally
            {
                _bufferFlushTimer.Start();
            }
        }
    }
}
