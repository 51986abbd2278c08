using System.Collections.Generic;
using RASAPI;
using Xunit;

public class RASErrorCodesTests
{
    [Fact]
    public void KnownCodeHasItsTextAndUnknownCodeThrows()
    {
        var codes = new RASErrorCodes();

        Assert.Contains("user name", codes.GetDescription(691));
        Assert.Throws<KeyNotFoundException>(() => codes.GetDescription(0));
    }
}
