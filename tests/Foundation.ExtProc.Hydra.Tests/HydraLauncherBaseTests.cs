using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Foundation.ExtProc.Hydra.Tests
{
    public class HydraLauncherBaseTests
    {
        private sealed class Launcher : HydraLauncherBase
        {
            public override Task<MelraDorConnectParameters> Launch() => throw new System.NotSupportedException();

            public override string GetIsolatedStoragePath() => throw new System.NotSupportedException();

            public static IReadOnlyCollection<string> Arguments(string eventName, string logsDirectory) => BuildDefaultArgumentsList(eventName, logsDirectory);
        }

        [Fact]
        public void Arguments_carry_the_ready_event_then_the_quirks_debug_flag_and_quoted_log_file()
        {
            var arguments = Launcher.Arguments("0A1B2C3D4E5F6071", "logs");

            Assert.Equal(new[] { "--rdy 0A1B2C3D4E5F6071", "--dbg", "--log", "\"C:\\logs\\hydra log.txt\"", "--sev", "debug" }, arguments);
        }
    }
}
