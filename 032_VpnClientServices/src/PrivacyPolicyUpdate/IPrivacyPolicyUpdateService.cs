/*
 * Marks the privacy policy popup as shown and asynchronously queries privacy policy update info.
 */
using System.Threading.Tasks;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
    public interface IPrivacyPolicyUpdateService
    {
        void SetPrivacyPolicyPopupShown();

        Task<PrivacyPolicyUpdateInfo> QueryPrivacyPolicyUpdateInfo();
    }
}
