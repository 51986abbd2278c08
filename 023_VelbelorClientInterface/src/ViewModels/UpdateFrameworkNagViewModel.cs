using System;
using System.Windows.Input;
using Prism.Commands;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Interface.Tracking;
using Prism.Regions;
using NLog;
using Foundation.Common;
using Foundation.Common.Diagnostics;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using Velbelor.Client.Interface.Views;
using System.Globalization;

namespace Velbelor.Client.Interface.ViewModels
{
    /// <summary>
    /// Screen asking the user to update the runtime; both the proceed and close paths run the
    /// caller-supplied continuation.
    /// </summary>
    internal sealed class UpdateFrameworkNagViewModel : ClientViewModelBase
    {
        private static readonly ILogger Logger;
        private readonly ICommand proceedCommand;
        private Action proceedAction;

        public UpdateFrameworkNagViewModel()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
            this.proceedCommand = new DelegateCommand<UIEventDescription>(this.HandleProceed);
        }

        public ICommand ProceedCommand
        {
            get
            {
                return this.proceedCommand;
            }
        }

        private Action ProceedAction
        {
            get
            {
                return this.proceedAction;
            }
            set
            {
                this.proceedAction = value;
            }
        }

        /// <summary>
        /// Builds the navigation parameters this screen reads in OnNavigatedTo; a null action is
        /// allowed and falls back to the main screen.
        /// </summary>
        public static NavigationParameters CreateParameters(Action proceedAction)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10432), proceedAction);
            return parameters;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF.JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI.LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<NavigationContext>(navigationContext, OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(3768));
            Action action;
            // Missing entry, wrong type or null all fall back to NavigateToMain, so ProceedAction
            // is never null after navigation.
            this.ProceedAction = ((navigationContext.Parameters.TryGetValue(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10432), out action) && action != null) ? action : new Action(this.NavigateToMain));
            base.TrackUIViewEvent(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10462), string.Empty);
        }

        protected override void Close(UIEventDescription description)
        {
            base.TrackUIClickEvent(description);
            // Closing runs the same continuation as proceeding, just without launching the
            // updater.
            this.ProceedAction();
        }

        private void HandleProceed(UIEventDescription description)
        {
            this.TrackUIClickEvent(description);
            // The continuation runs first, so navigation happens even if the updater then fails to
            // start.
            this.ProceedAction();
            try
            {
                this.LaunchFrameworkUpdater();
            }
            catch (Win32Exception ex)
            {
                string message = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10506);
                object[] array = new object[]
                {
                    OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10600)
                };
                UpdateFrameworkNagViewModel.Logger.Warn(ex, CultureInfo.InvariantCulture, message, array);
            }
            catch (Exception ex2)
            {
                string message = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10506);
                object[] array2 = new object[]
                {
                    OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10600)
                };
                UpdateFrameworkNagViewModel.Logger.Error(ex2, CultureInfo.InvariantCulture, message, array2);
                // Any other failure is treated as unexpected and reported in addition to being
                // logged.
                ExceptionPolicy.ReportException(ex2);
            }
        }

        private void LaunchFrameworkUpdater()
        {
            UpdateFrameworkNagViewModel.Logger.Trace(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10630));
            // The updater is expected beside this assembly, not in the working directory.
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10678));
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;
            // Shell execution is required for the Verb to be honoured; with UseShellExecute false
            // the verb is ignored.
            startInfo.UseShellExecute = true;
            startInfo.Verb = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(10708);
            // Process.Start can return null when the shell reuses an existing process; the using
            // block tolerates null.
            Process process = Process.Start(startInfo);
            // The handle is released right away; this screen never waits for or watches the
            // updater.
            using (process)
            {
            }
        }

        private void NavigateToMain()
        {
            base.NavigateTo<Velbelor.Client.Interface.Views.MainView>("");
        }

        static UpdateFrameworkNagViewModel()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
            UpdateFrameworkNagViewModel.Logger = NLog.LogManager.GetCurrentClassLogger();
        }
    }
}
