/*
 * One link in a chain of launch steps. It shows the shell window, publishes an event asking the
 * main window to show and activate, and then runs the next step. The next step is called from a
 * finally block, so it runs whether showing succeeded, the user closed the app first, or an error
 * was logged and reported.
 */
using System;
using System.Globalization;
using Velbelor.Client.Interface.Windows;
using Foundation.Common.Diagnostics;
using NLog;
using Prism.Events;
using Vpn.Client.Interface.Events.MainWindow;

namespace Velbelor.Client.Interface.LaunchStrategy
{
    public sealed class ShowMainWindowLaunchStrategy : IApplicationLaunchStrategy
    {
        #region Constants and Fields

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly IApplicationLaunchStrategy _nextStrategy;
        private readonly IEventAggregator _eventAggregator;
        private readonly Shell _shell;

        #endregion

        #region Constructors

        public ShowMainWindowLaunchStrategy(
            IApplicationLaunchStrategy nextStrategy,
            IEventAggregator eventAggregator,
            Shell shell)
        {
            // Every dependency is checked for null at construction, so Execute uses them without
            // further checks.
            _nextStrategy = Requires.NotNull(nextStrategy, "nextStrategy");
            _eventAggregator = Requires.NotNull(eventAggregator, "eventAggregator");
            _shell = Requires.NotNull(shell, "shell");
        }

        #endregion

        #region Private properties

        private IApplicationLaunchStrategy NextStrategy
        {
            get { return _nextStrategy; }
        }

        private IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }

        private Shell Shell
        {
            get { return _shell; }
        }

        #endregion

        #region Public methods

        public void Execute()
        {
            try
            {
                Shell.Show();
                EventAggregator.GetEvent<ShowAndActivateMainWindowEvent>().Publish();
            }
            catch (InvalidOperationException)
            {
                //it might happen that app is closed by user before execution is completed
            }
            catch (Exception ex)
            {
                // Any other failure is logged and passed to the exception policy but not rethrown,
                // so the chain still continues.
                Log.Error(ex, CultureInfo.InvariantCulture, Resources.Error, "Execute");
                ExceptionPolicy.ReportException(ex);
            }
            finally
            {
                // This runs in every outcome of the try block, so a failure in this step never
                // halts the rest of the launch sequence.
                NextStrategy.Execute();
            }
        }

        #endregion
    }
}
