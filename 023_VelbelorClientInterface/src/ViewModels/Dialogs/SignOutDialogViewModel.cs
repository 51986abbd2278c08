using Vpn.Client.Services.Linking;
using Vpn.Client.Interface.Common;
using Prism.Regions;
using NLog;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.Tracking;
using Foundation.UnifiedApi;
using Prism.Commands;
using System.Windows.Input;

using System.Runtime.CompilerServices;

namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
    /// <summary>
    /// View model for the sign-out screen: shows the signed-in email, unlinks the device on command
    /// and reports the outcome through the dialog service.
    /// </summary>
    internal sealed class SignOutDialogViewModel : BaseDialogViewModel
    {
        private static readonly NLog.ILogger Logger;
        private string _email;
        private bool _isWaiting;
        private System.Windows.Input.ICommand _signOutCommand;
        private Vpn.Client.Services.Linking.ILinkingService _linkingService;
        
        public System.Windows.Input.ICommand SignOutCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Created lazily on first read and then reused, so every binding sees the same
                // command instance. The parameter is the UI event description passed on to click
                // tracking.
                return (_signOutCommand ?? (_signOutCommand = new Prism.Commands.DelegateCommand<Vpn.Client.Interface.Tracking.UIEventDescription>(new System.Action<Vpn.Client.Interface.Tracking.UIEventDescription>(SignOut))));
            }
        }
        
        public string Email
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._email;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetProperty<string>(ref this._email, value, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10924));
            }
        }

        public bool IsWaiting
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._isWaiting;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetProperty<bool>(ref this._isWaiting, value, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10938));
            }
        }

        [Unity.Dependency]
        internal Vpn.Client.Services.Linking.ILinkingService LinkingService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._linkingService;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._linkingService = value;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The navigation parameter is cast straight to string; a missing key gives null Notes,
            // while a value of another type throws here.
            base.Notes = (string)navigationContext.Parameters[OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(3806)];
            this.TrackUIViewEvent(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(11526), base.Notes);
            // Reset on every navigation so a busy state left over from an earlier visit does not
            // carry into this one.
            this.IsWaiting = false;
            this.Email = base.SettingsService.UserEmailAddress.Value;
        }
        
        /// <summary>
        /// Async void because it is a command handler; only UnifiedApiException is caught, so any
        /// other exception from the unlink escapes to the caller's synchronization context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void SignOut(Vpn.Client.Interface.Tracking.UIEventDescription description)
        {
            // IsWaiting is set to true here but never reset to false in this method; it is only
            // cleared by the next OnNavigatedTo.
            this.IsWaiting = true;
            this.TrackUIClickEvent(description);
            try
            {
                await this.LinkingService.UnlinkDevice();
                // Success is judged by the stored linking status after the call, not by the call
                // completing, so an unlink that returns normally but leaves the device linked is
                // still reported as a failure.
                if (this.SettingsService.LinkingStatus.Value == DeviceLinkingStatus.NotLinked)
                {
                    // The stored email is cleared only when the device is confirmed unlinked.
                    this.SettingsService.UserEmailAddress.Value = string.Empty;
                    this.DialogService.ShowSuccess(Vpn.Client.Interface.Common.LocalizedResources.SignOut_SignedOut);
                }
                else
                {
                    this.DialogService.ShowError(Vpn.Client.Interface.Common.LocalizedResources.SignOut_FailedToSignOut);
                }
            }
            catch (Foundation.UnifiedApi.UnifiedApiException ex)
            {
                SignOutDialogViewModel.Logger.Error(ex, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(16152));
                this.DialogService.ShowError(Vpn.Client.Interface.Common.LocalizedResources.SignOut_FailedToSignOut);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SignOutDialogViewModel()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SignOutDialogViewModel()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
            SignOutDialogViewModel.Logger = NLog.LogManager.GetCurrentClassLogger();
        }
    }
}
