using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xunit;

public class ContractTests
{
    /// <summary>
    /// WCF refuses a contract (or its callback contract) whose operations it cannot describe.
    /// </summary>
    [Fact]
    public void EveryServiceContractOfBothGenerationsLoads()
    {
        var contracts = typeof(ComLib.IConnection).Assembly.GetTypes()
            .Concat(typeof(Calmedor.ComLib.IConnection).Assembly.GetTypes())
            .Where(t => t.IsDefined(typeof(ServiceContractAttribute), false));

        foreach (var contract in contracts)
            Assert.NotEmpty(ContractDescription.GetContract(contract).Operations);
    }
}
