/*
 * Drives a bandwidth warning dialog. A caller builds navigation parameters with CreateData, and
 * OnNavigatedTo reads the BandwidthLimitState back from the same key to fill Title, Text, Brush,
 * IsDataBack and Notes. It then records a view event and publishes an event to show and activate
 * the main window. The upgrade command records the click, dismisses the dialog and navigates to
 * SubscriptionView in Bandwidth mode. DailyBandwidthService comes from Unity property injection
 * and is read only when formatting two of the four messages.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using Prism.Commands;
using Prism.Regions;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Unity;
using Velbelor.Client.Interface.Services;
using Velbelor.Client.Interface.Views;

using Vpn.Client.Services.Bandwidth;

namespace Velbelor.Client.Interface.ViewModels
{
    internal sealed class PlusLimitWarnedViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Green brush
        /// </summary>
        private readonly Brush GreenBrush;

        /// <summary>
        /// Orange brush
        /// </summary>
        private readonly Brush OrangeBrush;

        /// <summary>
        /// Red brush
        /// </summary>
        private readonly Brush RedBrush;

        /// <summary>
        /// Current brush
        /// </summary>
        private Brush _brush;

        /// <summary>
        /// Flag for restored data
        /// </summary>
        private bool _isDataBack;

        /// <summary>
        /// Message
        /// </summary>
        private string _text;

        /// <summary>
        /// Title
        /// </summary>
        private string _title;

        /// <summary>
        /// Command
        /// </summary>
        private readonly ICommand _upgradeNowCommand;

        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlusLimitWarnedViewModel()
        {
            // The command is built once here and returned by UpgradeNowCommand, so every binding
            // shares one instance, unlike the base class's DismissDialogCommand, which builds a
            // new one on each read.
            _upgradeNowCommand = new DelegateCommand<UIEventDescription>(HandleUpgradeNowCommand);

            // Each instance builds its own three brushes, and OnNavigatedTo picks one per limit
            // state: green for Limited, orange for the 50 and 80 states, red for 100.
            GreenBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 227, 111));
            OrangeBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 175, 94));
            RedBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 94, 94));
        }


        /// <summary>
        /// Gets the title
        /// </summary>
        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _title;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// Gets the message
        /// </summary>
        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty(ref _text, value);
            }
        }

        /// <summary>
        /// Gets the brush
        /// </summary>
        public Brush Brush
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _brush;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetProperty(ref _brush, value);
            }
        }

        /// <summary>
        /// Gets a value indicating if data back
        /// </summary>
        public bool IsDataBack
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isDataBack;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Only the Limited case in OnNavigatedTo assigns this, setting it to true.
                SetProperty(ref _isDataBack, value);
            }
        }

        /// <summary>
        /// Gets the upgrade now command
        /// </summary>
        public ICommand UpgradeNowCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _upgradeNowCommand;
            }
        }

        /// <summary>
        /// Gets the service
        /// </summary>
        [Unity.Dependency]
        internal IDailyBandwidthService DailyBandwidthService { get; set; }

        /// <summary>
        /// Creates the navigation parameters for the given limit state
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static NavigationParameters CreateData(BandwidthLimitState state)
        {
            // The state is stored under VelbelorNavParameterNames.BandwidthLimit, the key
            // OnNavigatedTo reads back; navigation parameters built elsewhere without that key
            // skip the whole switch.
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(VelbelorNavParameterNames.BandwidthLimit, state);
            return parameters;
        }

        /// <summary>
        /// On navigated to
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            BandwidthLimitState state;
            // If nothing comes back under the key, no display property changes, but the view event
            // is still tracked and the main window still shown, with Notes keeping its prior
            // value.
            if (navigationContext.Parameters.TryGetValue(VelbelorNavParameterNames.BandwidthLimit, out state))
            {
                // A state outside the four listed cases matches nothing and likewise leaves every
                // display property as it was.
                switch (state)
                {
                    case BandwidthLimitState.Limited:
                        Title = LocalizedResources.Bandwidth_ConnectionRestoredTitle;
                        // TrafficLimit is divided by 1048576 with integer division, so 524288000
                        // and 524288001 both give 500; the quotient is argument 0 of the localized
                        // format string and Environment.NewLine is argument 1.
                        Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, LocalizedResources.Bandwidth_ConnectionRestoredText, DailyBandwidthService.TrafficLimit / 1048576L, Environment.NewLine);
                        Brush = GreenBrush;
                        IsDataBack = true;
                        // Notes is the text sent with the view event tracked after the switch.
                        Notes = "limit";
                        break;
                    case BandwidthLimitState.Reached50Limit:
                        Title = LocalizedResources.Bandwidth_Limit50ReachedTitle;
                        Text = LocalizedResources.Bandwidth_Limit50ReachedText;
                        Brush = OrangeBrush;
                        Notes = "50TB";
                        break;
                    case BandwidthLimitState.Reached80Limit:
                        Title = LocalizedResources.Bandwidth_Limit80ReachedTitle;
                        // Same computation as the Limited case; DailyBandwidthService must already
                        // be injected, or reading TrafficLimit throws a NullReferenceException.
                        Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, LocalizedResources.Bandwidth_Limit80ReachedText, DailyBandwidthService.TrafficLimit / 1048576L, Environment.NewLine);
                        Brush = OrangeBrush;
                        Notes = "80TB";
                        break;
                    case BandwidthLimitState.Reached100Limit:
                        Title = LocalizedResources.Bandwidth_Limit100ReachedTitle;
                        Text = LocalizedResources.Bandwidth_Limit100ReachedText;
                        Brush = RedBrush;
                        Notes = "100TB";
                        break;
                }
            }
            // Tracking and the window event run after the switch whichever case, if any, matched.
            this.TrackUIViewEvent("DataVolumeWarning", Notes);
            EventAggregator.GetEvent<Vpn.Client.Interface.Events.MainWindow.ShowAndActivateMainWindowEvent>().Publish();
        }

        /// <summary>
        /// Processes the upgrade now command
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleUpgradeNowCommand(UIEventDescription description)
        {
            _logger.Trace("xxx");

            // The description must not be null, because its Placement is read when the parameters
            // are built below.
            TrackUIClickEvent(description);

            // The dialog is closed first, so the navigation below runs after this dialog has been
            // dismissed.
            DialogService.DismissDialog();

            // Passes the clicked element's placement and SubscriptionViewMode.Bandwidth under the
            // two subscription keys.
            var navigationParameters = new NavigationParameters
            {
                { VelbelorNavParameterNames.SubscriptionViewModePlacement, description.Placement },
                { VelbelorNavParameterNames.SubscriptionViewMode, SubscriptionViewMode.Bandwidth }
            };

            NavigateTo<SubscriptionView>(navigationParameters);
        }
    }
}
