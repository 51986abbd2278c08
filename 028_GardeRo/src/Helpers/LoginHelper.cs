using System.Linq;
using System.Threading.Tasks;
using GardeRo.ViewModel;

namespace GardeRo.Helpers
{
    public static class LoginHelper
    {
        /// <summary>
        /// Fetches the account, the server list and the public IP after a login (or a start with a
        /// saved session), all three at once; true when each of them came.
        /// </summary>
        public static bool AfterLoginDataRefresh()
        {
            var tasks = MainViewConnectionPageViewModel.Instance.GetUpdateUserIPNetworkTasks();
            foreach (var task in tasks)
                task.Start();
            Task.WaitAll(tasks);
            return tasks.All(t => t.Result);
        }
    }
}
