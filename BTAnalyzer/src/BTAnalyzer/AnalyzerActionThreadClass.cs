/*
 * Runs one worker thread that drains a shared queue of analyzer actions and, for each
 * PRINERELTriggerBtDump action, calls prinerelAPI.SendDumpCommand unless it came too soon after
 * the previous action. Producers add AnalyzerActionQueueInfo items to the queue under a lock on
 * the queue object, then set the AutoResetEvent to wake the worker. The constructor starts the
 * thread at once, and StopAnalyzerActionThread ends it. The only state that lasts across items is
 * the tick of the previous action, which throttles bursts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing;
using TrinityContext;

namespace BTAnalyzer
{
  public class AnalyzerActionThreadClass
  {
    private bool ExitThread = false;
    /// <summary>
    /// Static, so every instance shares the context passed to the most recently constructed
    /// instance.
    /// </summary>
    private static IServiceContext m_ServiceContext;
    /// <summary>
    /// Tick of the last handled action; 0 means none has been handled yet. It is updated even when
    /// the action is dismissed.
    /// </summary>
    private long PreviousAnalyzerActionTick = 0;
    private Thread listenThread;
    private Queue<AnalyzerActionQueueInfo> analyzerActionQueue;
    /// <summary>
    /// The item being handled, set by the worker loop just before HandleEvent reads it.
    /// </summary>
    private AnalyzerActionQueueInfo analyzerActionQueueInfo = null;
    private AutoResetEvent analyzerActionQueueNotEmptyEvent;

    /// <summary>
    /// Minimum gap in milliseconds between actions; a gap equal to or shorter than this is
    /// dismissed.
    /// </summary>
    private int consecutiveTriggerTimeAllowed = 0;

    bool realtime = false;


    WRTAPI prinerelAPI = null;



    //constructor
    public AnalyzerActionThreadClass(Queue<AnalyzerActionQueueInfo> AnalyzerActionQueue,
                      AutoResetEvent AnalyzerActionQueueNotEmptyEvent,
                      int ConsecutiveTriggerTimeAllowed,
                      bool realtime,
                      IServiceContext serviceContext)
    {

      m_ServiceContext = serviceContext;

      prinerelAPI = new WRTAPI(m_ServiceContext);

      consecutiveTriggerTimeAllowed = ConsecutiveTriggerTimeAllowed;
      analyzerActionQueue = AnalyzerActionQueue;
      analyzerActionQueueNotEmptyEvent = AnalyzerActionQueueNotEmptyEvent;
      this.realtime = realtime;




      // The thread starts inside the constructor, so all fields must be assigned above. It is a
      // foreground thread, so the process stays alive until StopAnalyzerActionThread is called.
      StartAnalyzerActionThread();
    }

    private void StartAnalyzerActionThread()
    {
      listenThread = new Thread(new ThreadStart(AnalyzerActionThread));
      listenThread.Start();
    }

    public void StopAnalyzerActionThread()
    {
      m_ServiceContext.Logger.Info("StopAnalyzerActionThread: Start");
      // The flag is set before signalling so that the woken loop sees it after draining. Any items
      // still queued are processed before the thread exits, and Join blocks until then.
      ExitThread = true;
      analyzerActionQueueNotEmptyEvent.Set();
      listenThread.Join();
      m_ServiceContext.Logger.Info("StopAnalyzerActionThread: Stop");
    }

    /// <summary>
    /// The first action is always sent. Each later one is measured against the previous action's
    /// tick. Example with a 5000 ms threshold: events at 10 s, 12 s, 16 s and 22 s give a send,
    /// then a dismiss (2000), then a dismiss (4000, measured from 12 s rather than 10 s), then a
    /// send (6000). A steady burst keeps being suppressed until a quiet gap longer than the
    /// threshold occurs.
    /// </summary>
    private void HandleEvent()
    {

      if (PreviousAnalyzerActionTick == 0)
      {
        if (analyzerActionQueueInfo.actionType == ActionType.PRINERELTriggerBtDump)
        {
          m_ServiceContext.Logger.Debug("AnalyzerActionThread: HandleEvent 1st time - Should Take PRINERELTriggerBtDump action");
          prinerelAPI.SendDumpCommand(analyzerActionQueueInfo.ActionInfo, analyzerActionQueueInfo.AnalyzerName, analyzerActionQueueInfo.PRINERELFolderName, realtime);


        }
        // Action types other than PRINERELTriggerBtDump still set the reference tick, so they also
        // count toward the throttling gap.
        PreviousAnalyzerActionTick = analyzerActionQueueInfo.eventTicks;
      }
      else
      {
        // Ticks are 100 ns units. Integer division by 10,000 truncates to whole milliseconds.
        long elapseTime = (analyzerActionQueueInfo.eventTicks - PreviousAnalyzerActionTick) / TimeSpan.TicksPerMillisecond; //millisecond
        m_ServiceContext.Logger.Debug(
          string.Format("AnalyzerActionThread: HandleEvent, Tick={0} ElapseTriggerTime={1}, Info:{2}",
          analyzerActionQueueInfo.eventTicks, elapseTime, analyzerActionQueueInfo.ActionInfo));

        PreviousAnalyzerActionTick = analyzerActionQueueInfo.eventTicks;

        if (elapseTime <= consecutiveTriggerTimeAllowed)
        {
          m_ServiceContext.Logger.Debug(
            string.Format("AnalyzerActionThread: HandleEvent -consecutiveTriggerTimeAllowed- Dismiss action: {0} less than {1}",
            elapseTime, consecutiveTriggerTimeAllowed));
        
        }
        else
        {

          if (analyzerActionQueueInfo.actionType == ActionType.PRINERELTriggerBtDump)
          {
            m_ServiceContext.Logger.Debug(
            string.Format("AnalyzerActionThread: HandleEvent -- Should Take PRINERELTriggerBtDump action: {0} greater than than {1}",
            elapseTime, consecutiveTriggerTimeAllowed));
            prinerelAPI.SendDumpCommand(analyzerActionQueueInfo.ActionInfo, analyzerActionQueueInfo.AnalyzerName, analyzerActionQueueInfo.PRINERELFolderName, realtime);

          }
        }
      }
    }

    /// <summary>
    /// The wait returns on a signal from a producer or from Stop. The whole queue is drained under
    /// the lock, so SendDumpCommand runs while producers are blocked. One signal can cover many
    /// items because AutoResetEvent does not count signals.
    /// </summary>
    private void AnalyzerActionThread()
    {
      while (true)
      {
        analyzerActionQueueNotEmptyEvent.WaitOne();
        lock (analyzerActionQueue)
        {
          while (analyzerActionQueue.Count != 0)
          {
            analyzerActionQueueInfo = analyzerActionQueue.Dequeue();
            HandleEvent();
          }
        }

        // The exit flag is checked only after draining, so a Stop signal still flushes any pending
        // actions first.
        if (ExitThread == true)
          break;
      }
    }
  } // end class
} //end  namespace
