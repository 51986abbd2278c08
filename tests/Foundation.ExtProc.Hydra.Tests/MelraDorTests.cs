using System.Runtime.InteropServices;
using Foundation.Common.Interop;
using Xunit;

namespace Foundation.ExtProc.Hydra.Tests
{
    public class MelraDorTests
    {
        [Fact]
        public void Errors_the_host_raises_are_hydra_errors_and_failures_to_reach_it_are_ext_proc_errors()
        {
            var raised = MelraDor.ToException("Start", new COMException("bad configuration", unchecked((int) 0x80040201)));
            var unreachable = MelraDor.ToException("Start", new COMException("server unavailable", unchecked((int) 0x800706BA)));

            Assert.IsType<HydraException>(raised);
            Assert.Equal("Start failed: bad configuration", raised.Message);
            Assert.IsType<ExtProcException>(unreachable);
        }
    }
}
