using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using Foundation.Rpc;
using Xunit;

public class ChannelContractTests
{
    [Fact]
    public void ChannelLoadsAsContractWithSessionOperationsAndFault()
    {
        var contract = ContractDescription.GetContract(typeof(IChannel));

        var subscribe = contract.Operations.Find("SubscribeToEvents");
        var unsubscribe = contract.Operations.Find("UnsubscribeFromEvents");
        Assert.True(subscribe.IsInitiating);
        Assert.True(unsubscribe.IsTerminating);
        Assert.All(contract.Operations, op => Assert.Equal(typeof(GenericOperationFault), op.Faults.Single().DetailType));
    }

    [Fact]
    public void FaultRoundTripsAndPrintsProblemInQuotes()
    {
        var serializer = new DataContractSerializer(typeof(GenericOperationFault));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, new GenericOperationFault { Operation = "Connect", Problem = "no route" });
        stream.Position = 0;

        var copy = (GenericOperationFault)serializer.ReadObject(stream);

        Assert.Equal("Connect:\"no route\"", copy.ToString());
        Assert.Equal("Connect:\"\"", new GenericOperationFault { Operation = "Connect" }.ToString());
    }
}
