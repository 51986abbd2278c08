using Foundation.Rpc;
using Xunit;

public class ChannelContractTests
{
    [Fact]
    public void FaultPrintsProblemInQuotes()
    {
        Assert.Equal("Connect:\"no route\"", new GenericOperationFault { Operation = "Connect", Problem = "no route" }.ToString());
    }
}
