using RASAPI;
using Xunit;

public class RASErrorCodesTests
{
    [Fact]
    public void KnownCodeHasItsTextAndUnknownCodeGetsTheFallback()
    {
        var codes = new RASErrorCodes();

        Assert.Contains("user name", codes.GetDescription(691));
        Assert.Equal("Unknown error code 0. ", codes.GetDescription(0));
    }
}
