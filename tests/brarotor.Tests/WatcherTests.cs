using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BraroTor.Common;
using Xunit;

namespace BraroTor.Tests
{
    /// <summary>
    /// Hands out the tasks queued to it; runs them only when asked.
    /// </summary>
    internal class RecordingScheduler : TaskScheduler
    {
        public readonly BlockingCollection<Task> Queued = new BlockingCollection<Task>();

        protected override void QueueTask(Task task)
        {
            Queued.Add(task);
        }

        public void RunOnOwnThread(Task task)
        {
            new Thread(() => TryExecuteTask(task)) { IsBackground = true }.Start();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Queued.ToArray();
        }
    }

    [Collection("brarotor")]
    public class WatcherTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly ProgramFixture _fixture;

        public WatcherTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task The_watcher_polls_the_service_and_the_internet_and_hands_a_lost_service_to_the_UI_thread()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            serviceInterface.InitServiceConnection();
            var startup = new AppStartup();
            var back = new RecordingScheduler();
            var ui = new RecordingScheduler();
            try
            {
                typeof(AppStartup).GetMethod("CheckServiceAndNetStatusInThread", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(startup, new object[] { back, ui });
                Task pull;
                Assert.True(back.Queued.TryTake(out pull, Wait));
                back.RunOnOwnThread(pull);

                Task handler;
                if (!NetworkHelper.HasInternetConnection())
                {
                    // No internet: the UI thread gets status 2.
                    Assert.True(ui.Queued.TryTake(out handler, Wait));
                    Assert.Equal(2, await (Task<int>)pull);
                    return;
                }

                // The service answers its pings and the internet is there: the watcher goes on.
                Assert.False(ui.Queued.TryTake(out handler, TimeSpan.FromSeconds(2.5)));
                Assert.False(pull.IsCompleted);

                // The service is gone: the watcher stops and the UI thread takes over.
                ((ICommunicationObject)serviceInterface.Log).Abort();
                Assert.True(ui.Queued.TryTake(out handler, Wait));
                Assert.True(pull.IsCompleted);
            }
            finally
            {
                serviceInterface.Drop();
            }
        }
    }
}
