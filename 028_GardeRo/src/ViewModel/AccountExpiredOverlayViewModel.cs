using System.Windows.Input;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The overlay over the main view while the account's plan or traffic has run out: it offers
    /// the upgrade.
    /// </summary>
    public class AccountExpiredOverlayViewModel : ViewModelBase
    {
        private static AccountExpiredOverlayViewModel _instance;

        public static AccountExpiredOverlayViewModel Instance
        {
            get { return _instance ?? (_instance = new AccountExpiredOverlayViewModel()); }
        }

        public ICommand UpgradeCommand
        {
            get { return MainViewConnectionPageViewModel.Instance.ExtendGetPremiumCommand; }
        }
    }
}
