/*
 * Maps pages to XAML paths and asks Global.MainWindow to show them through one shared instance.
 * ChangePage returns a task that waits on a ManualResetEvent until MainFrameOnNavigated signals
 * that navigation finished.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System;
using BraroTor.Common;
using System.Threading.Tasks;

namespace GardeRo.UI
{
    public class PageManager
    {
        /// <summary>
        /// Login is 0, Signup 1, MainView 2, LoginLoading 3 and Current 4; Current has no mapped
        /// path.
        /// </summary>
        public enum Page
        {
            Login = 0,
            Signup,
            MainView,
            LoginLoading,
            Current,
        }

        private static PageManager _instance;
        private string _currentPageUri;

        private Dictionary<Page, string> _pageMapping;

        public Frame NavigatedPage;

        public static PageManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PageManager();

                return _instance;
            }
        }

        /// <summary>
        /// Reverse lookup of the last stored path; before any change, or when nothing matches, it
        /// yields Page.Current.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                foreach (var value in _pageMapping)
                {
                    if (value.Value == this._currentPageUri)
                        return value.Key;
                }
                return Page.Current;
            }
        }

        /// <summary>
        /// Set by MainFrameOnNavigated and reset by the waiting task, pairing one navigation with
        /// one wait.
        /// </summary>
        ManualResetEvent navigatedResetEvent = new ManualResetEvent(false);

        public PageManager()
        {
            _pageMapping = new Dictionary<Page, string>();

            _pageMapping.Add(Page.Login, @"UI/Pages/LoginPage.xaml");
            _pageMapping.Add(Page.LoginLoading, @"UI/Pages/LoginPageLoading.xaml");
            _pageMapping.Add(Page.MainView, @"UI/Pages/MainViewParentPage.xaml");
            _pageMapping.Add(Page.Signup, @"UI/Pages/SignupPage.xaml");
        }


        public void MainFrameOnNavigated(object sender, NavigationEventArgs navigationEventArgs)
        {
            navigatedResetEvent.Set();
        }

        public Task ChangePage(Page pageToChangeTo)
        {
            Debug.WriteLine("Changed page to: " + pageToChangeTo);

            if (_pageMapping.ContainsKey(pageToChangeTo))
            {
                // Stored before navigating, so CurrentPage reports the target while the frame is
                // still loading.
                _currentPageUri = _pageMapping[pageToChangeTo];
                var frame = Global.MainWindow.ChangePage(_pageMapping[pageToChangeTo]);
                NavigatedPage = frame;
            }
            else
            {
                SentryLogger.Me.QueueException(new Exception("Could not change to page: " + pageToChangeTo.ToString()));
                // Unmapped values such as Page.Current return null instead of a task.
                return null;
            }


            // Waiting in a separate task keeps the caller from blocking, and the reset readies the
            // event for the next change.
            return Task.Factory.StartNew(() =>
            {
                navigatedResetEvent.WaitOne();
                navigatedResetEvent.Reset();
            });
        }
    }
}
