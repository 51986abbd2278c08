using Calmedor.MessagingHost.Contracts;
using Newtonsoft.Json;
using Xunit;

public class MessagingHostContractTests
{
    [Fact]
    public void JsonUsesTheBrowserNames()
    {
        var server = JsonConvert.DeserializeObject<Server>("{\"id\":3,\"displayName\":\"Rome\",\"hostname\":\"it.example\"}");
        var user = JsonConvert.DeserializeObject<User>("{\"name\":\"ann\",\"account_type\":2}");

        Assert.Equal("it.example", server.HostName);
        Assert.Equal(2, user.AccountType);
    }
}
