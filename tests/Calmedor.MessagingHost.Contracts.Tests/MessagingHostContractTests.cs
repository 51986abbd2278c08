using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using Calmedor.MessagingHost.Contracts;
using Newtonsoft.Json;
using Xunit;

public class MessagingHostContractTests
{
    [Fact]
    public void ServiceLoadsAsContractAndServerTreeCrossesTheWire()
    {
        Assert.Equal(5, ContractDescription.GetContract(typeof(IMessagingHostService)).Operations.Count);

        var tree = new Server { Id = 1, DisplayName = "Europe" };
        tree.Children.Add(new Server { Id = 2, DisplayName = "Paris", HostName = "fr.example" });
        var serializer = new DataContractSerializer(typeof(List<Server>));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, new List<Server> { tree });
        stream.Position = 0;

        var copy = (List<Server>)serializer.ReadObject(stream);
        Assert.Equal("fr.example", copy[0].Children[0].HostName);
    }

    [Fact]
    public void JsonUsesTheBrowserNames()
    {
        var server = JsonConvert.DeserializeObject<Server>("{\"id\":3,\"displayName\":\"Rome\",\"hostname\":\"it.example\"}");
        var user = JsonConvert.DeserializeObject<User>("{\"name\":\"ann\",\"account_type\":2}");

        Assert.Equal("it.example", server.HostName);
        Assert.Empty(server.Children);
        Assert.Equal(2, user.AccountType);
    }
}
