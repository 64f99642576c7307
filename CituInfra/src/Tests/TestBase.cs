using System.Threading.Channels;
using CituInfra.DAL;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;

namespace CituInfra.Tests
{
    /// <summary>
    /// Runs one test on the calling thread: start message, the test's own logic, results table and
    /// completion message. Messages go out through MessagesChannelReader, which completes when the
    /// test ends; Stop cancels the run from another thread.
    /// </summary>
    public abstract class TestBase
    {
        private static readonly TimeSpan STOP_WAIT_TIMEOUT = TimeSpan.FromSeconds(30);

        protected readonly ILogger mLogger;
        protected readonly TestConfigurationBase mTestConfiguration;
        protected readonly NICInformation mDeviceInformation;
        protected readonly CancellationTokenSource mTestRunningCts = new();

        private readonly Channel<IMessage> mMessagesChannel = Channel.CreateUnbounded<IMessage>();
        private volatile bool mIsTestRunning;
        private DateTime mStartTestTime;
        private StatisticsCsvDAL mStatisticsCsvDal;

        public ChannelReader<IMessage> MessagesChannelReader => mMessagesChannel.Reader;

        protected TestBase(ILogger logger, TestConfigurationBase testConfiguration, NICInformation deviceInformation)
        {
            mLogger = logger;
            mTestConfiguration = testConfiguration;
            mDeviceInformation = deviceInformation;
        }

        public bool IsTestRunning() => mIsTestRunning;

        /// <summary>
        /// Returns when the test ends or is stopped. An exception of the test logic, such as
        /// TestResultFailException, reaches the caller.
        /// </summary>
        public void Start()
        {
            mIsTestRunning = true;
            mStartTestTime = DateTime.Now;
            try
            {
                PushStartTestMessage();
                StartLogic();
                PrintResultsTable();
                PushTestCompletedMessage();
            }
            finally
            {
                mStatisticsCsvDal?.Stop();
                mIsTestRunning = false;
                mMessagesChannel.Writer.TryComplete();
            }
        }

        /// <summary>
        /// Cancels the run and waits for it to end.
        /// </summary>
        public void Stop()
        {
            mTestRunningCts.Cancel();
            SpinWait.SpinUntil(() => !mIsTestRunning, STOP_WAIT_TIMEOUT);
        }

        /// <summary>
        /// From now on every statistics round of this test is written as CSV rows to csvPath.
        /// </summary>
        public void SetCsvPath(string csvPath)
        {
            var statisticsCsvDal = new StatisticsCsvDAL(mDeviceInformation.HwType, mDeviceInformation.MacType, mDeviceInformation.AvailableBusTypes);
            statisticsCsvDal.Start(csvPath);
            mStatisticsCsvDal?.Stop();
            mStatisticsCsvDal = statisticsCsvDal;
        }

        protected void PushMessages(params IMessage[] messages)
        {
            foreach (var message in messages)
            {
                mMessagesChannel.Writer.TryWrite(message);
            }
        }

        /// <summary>
        /// Queues the statistics for the CSV file, if one was set, without waiting for the write.
        /// </summary>
        protected void SaveStatisticsNoWait(CRFStatistics statistics, FlowConfigurations flowConfigurations)
        {
            _ = mStatisticsCsvDal?.InsertStatisticsAsync(flowConfigurations, statistics, mStartTestTime);
        }

        protected abstract void StartLogic();
        protected abstract void PrintResultsTable();
        protected abstract void PushStartTestMessage();
        protected abstract void PushTestCompletedMessage();
    }
}
