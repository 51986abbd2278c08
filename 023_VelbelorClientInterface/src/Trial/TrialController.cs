/*
 * Decides whether to show the opt-in trial screen and records when it was shown. The constructor
 * stores its dependencies and opens a sub-container for its own data. It then reads the current
 * user type, subscribes to subscription changes so that type stays current, and requests a
 * subscription refresh. NeedToShow returns true only for trial users who have never seen the
 * screen, or who last saw it at least one day ago. Show navigates to OptInView and stores a shown
 * flag and a UTC timestamp, which WasShownBefore and GetLastShownTime read back. Storage errors
 * are logged and replaced with defaults instead of being thrown.
 */
using NLog;
using Velbelor.Client.Interface.Views;
using System;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Properties;
using Foundation.Tracking;
using Vpn.Client.Interface.Common;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.Extensions;
using Foundation.Common.Data.Persistence;

using System.Runtime.CompilerServices;

namespace Velbelor.Client.Interface.Trial
{
    public sealed class TrialController : ITrialController
    {
        private static readonly NLog.ILogger Logger;
        /// <summary>
        /// This is a cached copy of the subscription's user type. It is set in the constructor and
        /// replaced by OnSubscriptionInfoChanged.
        /// </summary>
        private Vpn.Client.Services.Subscription.UserType _userType;
        /// <summary>
        /// Set by Show. It makes WasShownBefore true for the rest of this instance's life, even if
        /// the stored flag was never written or cannot be read.
        /// </summary>
        private bool _wasShown;
        /// <summary>
        /// Holds the container returned by Open, not the container passed to the constructor.
        /// </summary>
        private readonly Foundation.Common.Data.Persistence.IDataContainer _dataContainer;
        private readonly Foundation.Tracking.IMetaEventTracker _eventTracker;
        private readonly Vpn.Client.Infrastructure.Navigation.INavigationService _navigationService;
        private readonly Vpn.Client.Services.Subscription.ISubscriptionService _subscriptionService;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrialController(Foundation.Common.Data.Persistence.IDataContainer dataContainer, Foundation.Tracking.IMetaEventTracker eventTracker, Vpn.Client.Services.Subscription.ISubscriptionService subscriptionService, Vpn.Client.Infrastructure.Navigation.INavigationService navigationService)
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
            // Each dependency goes through LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG together with a
            // numbered FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK value, and the result is stored in the
            // field.
            this._eventTracker = PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<Foundation.Tracking.IMetaEventTracker>(eventTracker, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11546));
            this._navigationService = PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<Vpn.Client.Infrastructure.Navigation.INavigationService>(navigationService, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11574));
            this._subscriptionService = PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<Vpn.Client.Services.Subscription.ISubscriptionService>(subscriptionService, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11612));
            // Here the result is discarded. The next line opens a sub-container from the original
            // argument.
            PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<Foundation.Common.Data.Persistence.IDataContainer>(dataContainer, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11654));
            // All later reads and writes go to this opened container, under the keys used in Show.
            this._dataContainer = dataContainer.Open(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11684));
            this._userType = this.SubscriptionService.SubscriptionInfo.UserType;
            // The handler is attached before the refresh call. Any change event raised by that
            // refresh therefore updates _userType.
            this.SubscriptionService.SubscriptionInfoChanged += new EventHandler<SubscriptionChangedEventArgs>(this.OnSubscriptionInfoChanged);
            this.SubscriptionService.UpdateSubscriptionInfo();
        }
        
        private Foundation.Common.Data.Persistence.IDataContainer DataContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._dataContainer;
            }
        }

        private Foundation.Tracking.IMetaEventTracker EventTracker
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._eventTracker;
            }
        }
        
        private Vpn.Client.Infrastructure.Navigation.INavigationService NavigationService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._navigationService;
            }
        }

        private Vpn.Client.Services.Subscription.ISubscriptionService SubscriptionService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._subscriptionService;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NeedToShow()
        {
            // Only the Trial user type can produce true. Every other type returns false before any
            // storage is read.
            if (this._userType == Vpn.Client.Services.Subscription.UserType.Trial)
            {
                if (this.WasShownBefore())
                {
                    // Example: the screen was last shown yesterday at 10:00 UTC. At 09:00 today
                    // about 0.96 days have passed, so this is false. At 10:00 it is exactly 1.0,
                    // so it is true. If the flag is set but no timestamp can be read,
                    // GetLastShownTime returns the current time, the difference is about zero, and
                    // the screen is not shown.
                    return (System.DateTimeOffset.UtcNow - this.GetLastShownTime()).TotalDays >= 1.0;
                }
                // The screen has never been shown, so a trial user sees it right away.
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(string notes)
        {
            // The in-memory flag is set first. That way a failed write below still blocks a repeat
            // showing from this instance.
            this._wasShown = true;
            this.NavigationService.NavigateTo<OptInView>(notes);
            // Only the two writes are inside the try. An exception from NavigateTo reaches the
            // caller, and nothing is written in that case.
            try
            {
                // WasShownBefore reads this key (11698) back, and GetLastShownTime reads the
                // timestamp key (11718).
                this.DataContainer.Write(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11698), true);
                this.DataContainer.Write(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11718), System.DateTimeOffset.UtcNow);
            }
            catch (System.Exception ex)
            {
                TrialController.Logger.Error(ex, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11740));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WasShownBefore()
        {
            try
            {
                // The in-memory flag is checked first. Otherwise the result is true only if the
                // stored bool is read successfully and is true. A missing key or a stored false
                // gives false.
                return this._wasShown || (DataContainerExtensions.TryRead<bool>(this.DataContainer, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11698), out var flag) && flag);
            }
            catch (System.Exception ex)
            {
                TrialController.Logger.Error(ex, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11872));
                // Returning false after an error makes NeedToShow true for trial users.
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.DateTimeOffset GetLastShownTime()
        {
            try
            {
                // A missing timestamp gives the current time, so the elapsed time in NeedToShow is
                // about zero.
                return DataContainerExtensions.TryRead<System.DateTimeOffset>(this.DataContainer, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11718), out var result) ? result : System.DateTimeOffset.UtcNow;
            }
            catch (System.Exception ex)
            {
                TrialController.Logger.Error(ex, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12008));
                return System.DateTimeOffset.UtcNow;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TrialController()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
            // The logger is named after this class and is shared by all instances.
            TrialController.Logger = NLog.LogManager.GetCurrentClassLogger();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSubscriptionInfoChanged(object sender, Vpn.Client.Services.Subscription.SubscriptionChangedEventArgs e)
        {
            // Reads the new UserType from the event args as ValueEventArgs<SubscriptionInfo>.
            // Later NeedToShow calls then use it without querying the service again.
            this._userType = (e as Foundation.Common.ValueEventArgs<Vpn.Client.Services.Subscription.SubscriptionInfo>).Value.UserType;
        }
    }
}
