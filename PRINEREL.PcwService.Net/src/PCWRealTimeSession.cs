/*
 * Runs up to four real-time performance-counter sampling sessions behind service endpoints.
 * StartRTSession builds a session from counter configs, stores it under the lowest free id from 1
 * to 4, and starts one repeating timer per counter. Each timer calls OnTick, which appends a
 * sample to that counter's buffer of at most ten. GetRTSamples hands out and clears those buffers,
 * and StopRTSession stops a session's timers before removing the session. Every endpoint that
 * touches sessions and every tick lock this instance, so timer threads and callers take turns on
 * the shared dictionaries and buffers.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Timers;
using System.Threading;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.PcwService.Net.Service
{
    /// <summary>
    /// Request body naming one session by the id that StartRTSession returned in its Message.
    /// </summary>
    public class SessionData
    {
        [JsonProperty("session_id")]
        public int SessionId { get; set; }
    }

    [ServiceBinding("pcwrtservice")]
    internal class PcwRealTimeService : IWtfService
    {
        /// <summary>
        /// Stops every open session and its timers when the service is disposed.
        /// </summary>
        public void Dispose()
        {
            StopAllSessions();
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            // Used only for logging; every log call goes through ?., so nothing is logged before
            // this binding.
            _mServiceContext = serviceContext;
        }

        /// <summary>
        /// Caps the number of open sessions and also bounds the ids handed out, 1 to
        /// MAX_SESSIONS_NUM.
        /// </summary>
        internal readonly int MAX_SESSIONS_NUM = 4;
        private IServiceContext _mServiceContext = null;
        /// <summary>
        /// Open sessions keyed by id; an id can be handed out again once its session is stopped.
        /// </summary>
        private ConcurrentDictionary<int, PCWRunTimeSessionData> _rtSessions = null;
        /// <summary>
        /// Per session, the timers in the same order as the session's Counters, so a timer's list
        /// position matches the counterId it passes to OnTick.
        /// </summary>
        private ConcurrentDictionary<int, List<System.Timers.Timer>> _pcwRealTimeTimers = null;
        /// <summary>
        /// Samples kept per counter between reads; OnTick drops the oldest beyond this count.
        /// </summary>
        internal readonly int CyclicSamplesListSize = 10;

        internal PcwRealTimeService()
        {
            _rtSessions = new ConcurrentDictionary<int, PCWRunTimeSessionData>();
            _pcwRealTimeTimers = new ConcurrentDictionary<int, List<System.Timers.Timer>>();
        }

        [ServiceEndPointUrl("start_rt_session")]
        internal OperationMessage StartRTSession(List<CounterConfigData> countersConfig)
        {
            // Result stays false on every path except the one that stores and starts a session.
            var result = new OperationMessage { Result = false };
            lock (this)
            {
                try
                {
                    // Adds and removes both happen under this lock, so once this check passes a
                    // free id in 1..MAX_SESSIONS_NUM exists for the loop below.
                    if (_rtSessions.Count() >= MAX_SESSIONS_NUM)
                    {
                        var message = string.Format("Failed to start new session. Maximum sessions already opened:{0}.", MAX_SESSIONS_NUM);
                        _mServiceContext?.Logger.Error(message, 0);
                        result.Message = message;
                        return result;
                    }

                    var sessionDataObject = new PCWRunTimeSessionData();
                    sessionDataObject.Counters = new List<PCWRealTimeCounterData>();

                    foreach (var counterConfig in countersConfig)
                    {
                        var counterData = new PCWRealTimeCounterData();
                        // The category's type decides whether the instance name is passed; any
                        // exception here goes to the catch below, so the caller gets its message
                        // with Result false.
                        var performanceCounterCategory = new PerformanceCounterCategory(counterConfig.Counter.Category);
                        switch (performanceCounterCategory.CategoryType)
                        {
                            case PerformanceCounterCategoryType.SingleInstance:
                                counterData.Counter = new PerformanceCounter(
                                    counterConfig.Counter.Category,
                                    counterConfig.Counter.Counter);
                                break;
                            case PerformanceCounterCategoryType.MultiInstance:
                                counterData.Counter = new PerformanceCounter(
                                    counterConfig.Counter.Category,
                                    counterConfig.Counter.Counter,
                                    counterConfig.Counter.Instance);
                                break;
                            // Categories of any other type are skipped, so the session's Counters
                            // can be shorter than countersConfig and later indexes no longer match
                            // the request order.
                            default:
                                continue;
                        }
                        // System.Timers.Timer rejects zero or less, so such a counter fails the
                        // start here, before the session is stored and any of its timers started.
                        if (counterConfig.SamplingInterval <= 0)
                            throw new ArgumentException(string.Format("Invalid sampling interval {0} for counter {1}.",
                                counterConfig.SamplingInterval, counterConfig.Counter));
                        counterData.SamplingInterval = counterConfig.SamplingInterval;
                        counterData.CounterData = new CounterData()
                        {
                            Counter = counterConfig.Counter.Counter,
                            Category = counterConfig.Counter.Category,
                            Instance = counterConfig.Counter.Instance
                        };
                        counterData.CyclicSamplesList = new List<CounterValue>();
                        sessionDataObject.Counters.Add(counterData);
                    }

                    // Takes the lowest free id; for example, with sessions 1 and 3 open, the new
                    // session gets 2.
                    for (int sessionId = 1; sessionId < MAX_SESSIONS_NUM + 1; sessionId++)
                    {
                        if (_rtSessions.TryAdd(sessionId, sessionDataObject))
                        {
                            _mServiceContext?.Logger.Debug(string.Format("Started new realtime pcw session. SessionId:{0}.", sessionId), 0);

                            // Runs after the session is stored, because StartPollingTask looks it
                            // up by id; the id then becomes the caller's handle in Message.
                            StartPollingTask(sessionId);

                            result.Result = true;
                            result.Message = sessionId.ToString();
                            return result;
                        }
                    }

                    var failureMessage = "Failed to add new session.";
                    _mServiceContext?.Logger.Error(failureMessage, 0);
                    result.Message = failureMessage;
                }
                catch (Exception exception)
                {
                    // Exceptions raised while the counters are being built arrive here before the
                    // session is stored, so no session or timer exists for that request.
                    result.Message = exception.Message;
                }
            }
            return result;
        }

        [ServiceEndPointUrl("count_rt_sessions")]
        internal OperationMessage CountRTSessions()
        {
            lock (this)
            {
                // The count is returned as text in Message.
                return new OperationMessage
                {
                    Result = true,
                    Message = _rtSessions.Count().ToString()
                };
            }
        }

        [ServiceEndPointUrl("stop_all_rt_sessions")]
        internal OperationMessage StopAllSessions()
        {
            var operationMessage = new OperationMessage { Result = true };
            lock (this)
            {
                // Enumerating a ConcurrentDictionary while StopRTSession removes from it does not
                // throw, and the same thread re-enters the lock. Result is the AND of every stop,
                // so it is true when no session is open.
                foreach(var session in _rtSessions)
                {
                    operationMessage.Result &= StopRTSession(new SessionData() { SessionId = session.Key }).Result;
                }
            }
            return operationMessage;
        }

        [ServiceEndPointUrl("stop_rt_session")]
        internal OperationMessage StopRTSession(SessionData sessionData)
        {
            var operationMessage = new OperationMessage();
            lock (this)
            {
                operationMessage.Result = false;
                try
                {
                    // An unknown id counts as a failed stop with Result false, logged only at
                    // debug level.
                    if (!_rtSessions.TryGetValue(sessionData.SessionId, out PCWRunTimeSessionData session))
                    {
                        var message = string.Format("Failed get counters,session id {0} entry not exist", sessionData.SessionId);
                        _mServiceContext?.Logger.Debug(message, 0);
                        operationMessage.Message = message;
                        return operationMessage;
                    }

                    // Timers stop before the session is removed; a tick already waiting on the
                    // lock then finds no session in OnTick and returns.
                    StopPollingTask(sessionData.SessionId);

                    if (!_rtSessions.TryRemove(sessionData.SessionId, out PCWRunTimeSessionData sessionToRemove))
                    {
                        var message = string.Format("Failed remove session,session id {0}", sessionData.SessionId);
                        _mServiceContext?.Logger.Debug(message, 0);
                        operationMessage.Message = message;
                        return operationMessage;
                    }

                    operationMessage.Result = true;
                    operationMessage.Message = "Success";
                }
                catch (Exception exception)
                {
                    operationMessage.Message = exception.Message;
                }
            }

            return operationMessage;
        }

        [ServiceEndPointUrl("get_samples_rt")]
        internal IEnumerable<CounterValue[]> GetRTSamples(SessionData sessionData)
        {
            lock (this)
            {
                _mServiceContext?.Logger.Debug("GetRTSamples", 0);
                if (!_rtSessions.TryGetValue(sessionData.SessionId, out PCWRunTimeSessionData session))
                {
                    var message = string.Format("Failed get counters,session id {0} entry not exist", sessionData.SessionId);
                    _mServiceContext?.Logger.Debug(message, 0);
                    // An unknown session yields an empty sequence, not an error.
                    return Enumerable.Empty<CounterValue[]>();
                }

                var counters = session.Counters.ToArray();
                // Each counter's samples are copied into a new array, one per counter in Counters
                // order, so clearing the lists next leaves the result intact. For example,
                // counters holding 3 and 10 samples return arrays of lengths 3 and 10, and the
                // next call returns only samples taken after this one.
                var result = counters.Select(t => t.CyclicSamplesList.ToArray()).ToArray();

                session.Counters.ForEach(t => t.CyclicSamplesList.Clear());
                return result;
            }
        }

        /// <summary>
        /// Called from StopRTSession under its lock. A session with no timer list is only logged,
        /// so StopRTSession still goes on to remove the session.
        /// </summary>
        private void StopPollingTask(int sessionId)
        {
            var timerList = new List<System.Timers.Timer>();
            if (_pcwRealTimeTimers.TryGetValue(sessionId, out timerList))
            {
                foreach (var timer in timerList)
                {
                    timer.Stop();
                }

                if (!_pcwRealTimeTimers.TryRemove(sessionId, out List<System.Timers.Timer> timerListToRemove))
                {
                    _mServiceContext?.Logger.Error(string.Format("Failed to remove timers for session ID {0}", sessionId), 0);
                }
            }
            else
            {
                _mServiceContext?.Logger.Error(string.Format("Failed to find timers for session ID {0}", sessionId), 0);
            }
        }

        /// <summary>
        /// Runs under StartRTSession's lock after the session is stored. Errors are logged here and
        /// not rethrown, so StartRTSession reports success even if some timers did not start.
        /// </summary>
        private void StartPollingTask(int sessionId)
        {
            try
            {
                if (!_rtSessions.TryGetValue(sessionId, out PCWRunTimeSessionData session))
                {
                    var message = string.Format("Failed get counters,session id {0} entry not exist", sessionId);
                    _mServiceContext?.Logger.Debug(message, 0);
                    return;
                }

                _mServiceContext?.Logger.Debug(string.Format("Start listen to {0} counters", session.Counters.Count), 0);
                var timerList = new List<System.Timers.Timer>();
                // counterId is each counter's position in session.Counters, the index that OnTick
                // reads back.
                int counterId = 0;
                foreach (var counter in session.Counters)
                {
                    // The interval is in milliseconds; StartRTSession refuses zero or less.
                    System.Timers.Timer timer = new System.Timers.Timer(counter.SamplingInterval);
                    // Each timer keeps its own counter's index, as counterId moves on.
                    var timerCounterId = counterId;
                    timer.Elapsed += (object sender, ElapsedEventArgs e) => OnTick(sender, e, sessionId, timerCounterId);
                    // AutoReset keeps the timer firing every interval until StopPollingTask stops
                    // it; Elapsed runs on pool threads, which is why OnTick takes the lock.
                    timer.AutoReset = true;
                    timer.Enabled = true;
                    timer.Start();
                    counterId++;
                    timerList.Add(timer);
                }

                // Stored under the session id so StopPollingTask can find and stop these timers.
                if (!_pcwRealTimeTimers.TryAdd(sessionId, timerList))
                {
                    _mServiceContext?.Logger.Debug(string.Format("Failed to add timer for session {0}", sessionId), 0);
                }
                _mServiceContext?.Logger.Debug("Done", 0);
            }
            catch (Exception exception)
            {
                _mServiceContext?.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Runs on a timer thread; the lock serializes it with the endpoints and with other timers'
        /// ticks.
        /// </summary>
        internal void OnTick(Object source, ElapsedEventArgs e, int sessionId, int counterId)
        {
            lock (this)
            {
                try
                {
                    // Returns quietly when the session was stopped after this tick was queued.
                    if (!_rtSessions.TryGetValue(sessionId, out var session))
                    {
                        return;
                    }

                    // Each tick samples only the counter this timer was created for, at its own
                    // interval.
                    var counter = session.Counters[counterId];
                    // NextSample reads the counter's current raw value together with its
                    // timestamp.
                    CounterSample sample = counter.Counter.NextSample();
                    var sampleData = new CounterValue
                    {
                        Counter = {
                            Category = counter.CounterData.Category,
                            Counter = counter.CounterData.Counter,
                            Instance = counter.CounterData.Instance,
                        },
                        Timestamp = sample.TimeStamp,
                        RawValue = sample.RawValue
                    };

                    // Keeps at most CyclicSamplesListSize samples: when 10 are held, the oldest at
                    // index 0 is dropped before the new one is added, so with no read in between
                    // an 11th tick leaves samples 2 to 11.
                    if (counter.CyclicSamplesList.ToArray().Length == CyclicSamplesListSize)
                    {
                        counter.CyclicSamplesList.RemoveAt(0);
                    }
                    counter.CyclicSamplesList.Add(sampleData);
                }
                catch (Exception exception)
                {
                    // A failing counter ends this tick, and the timer keeps firing.
                    _mServiceContext?.Logger.Error(exception);
                }
            }
        }
    }
}
