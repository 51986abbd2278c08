/*
 * Runs an update through its view model once the window has loaded, then closes the window when
 * that task ends. InitData must run before Loaded, or both values reach Update as null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GardeRo.Background;
using GardeRo.ViewModel;

namespace GardeRo.UI
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private string _updateUrl;
        private string _arguments;

        public UpdateWindow()
        {
            InitializeComponent();

            DataContext = new UpdateWindowViewModel();
        }

        public void InitData(string updateUrl, string arguments)
        {
            _updateUrl = updateUrl;
            _arguments = arguments;
        }

        private void UpdateWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var returnTask = (DataContext as UpdateWindowViewModel).Update(_updateUrl, _arguments, Dispatcher);

            var dispatcher = Dispatcher;

            global::System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Waiting on a pool thread keeps the UI thread responsive, and Close is marshalled
                // back to the window's own thread.
                returnTask.Wait();
                dispatcher.Invoke(Close);
            });
        }
    }
}
