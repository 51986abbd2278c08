using System.Windows;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The main view's overlay over the tabs: shown while the account has run out.
    /// </summary>
    public class MainViewParentViewModel : ViewModelBase
    {
        public enum OverlayVisibilityState
        {
            None,
            PremiumAccountExpiredOverlay,
            FreeAccountExpiredOverlay,
            FreeTrafficUsedOverlay
        }

        private static MainViewParentViewModel _instance;
        private OverlayVisibilityState _overlayState;

        public static MainViewParentViewModel Instance
        {
            get { return _instance ?? (_instance = new MainViewParentViewModel()); }
        }

        public OverlayVisibilityState OverlayState
        {
            get { return _overlayState; }
            set
            {
                _overlayState = value;
                OnPropertyChanged("OverlayState");
                OnPropertyChanged("OverlayVisibility");
            }
        }

        public Visibility OverlayVisibility
        {
            get { return OverlayState == OverlayVisibilityState.None ? Visibility.Collapsed : Visibility.Visible; }
        }
    }
}
