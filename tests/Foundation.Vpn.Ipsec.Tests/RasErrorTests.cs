using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Foundation.Common.Networking;
using Foundation.Vpn.Ipsec.Ras;
using Foundation.Vpn.Ipsec.Ras.Internal;
using Xunit;

namespace Foundation.Vpn.Ipsec.Tests
{
    public class RasErrorTests
    {
        [Fact]
        public void Server_unreachable_codes_become_vpn_errors_with_the_ras_message_and_others_adapter_errors()
        {
            var unreachable = new RasException("The remote server did not respond.", 809).ToVpnException();
            var addressTaken = new RasException("Address in use.", 817).ToVpnException();
            var other = new RasException("Other.", 720).ToVpnException();

            Assert.IsType<VpnException>(unreachable);
            Assert.Equal("The remote server did not respond.", unreachable.Message);
            Assert.Equal(NetworkAdapterStatus.AddressAlreadyExists, Assert.IsType<VpnAdapterException>(addressTaken).Status);
            Assert.Equal("ErrorCode=817.", addressTaken.Message);
            Assert.Equal(NetworkAdapterStatus.UndefinedError, Assert.IsType<VpnAdapterException>(other).Status);
        }

        [Fact]
        public void Code_without_system_text_gets_the_generic_message_and_keeps_its_code_when_serialized()
        {
            var error = RasErrorHelper.CreateRasException(-5);

            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, error);
            stream.Position = 0;
            var copy = (RasException) formatter.Deserialize(stream);

            Assert.Equal("Generic error. Code: -5", error.Message);
            Assert.Equal(-5, copy.ErrorCode);
            Assert.Equal(-5, copy.HResult);
        }
    }
}
