using System;
using Prism.Regions;
using Velbelor.Client.Interface.ViewModels;

namespace Velbelor.Client.Interface.Extensions
{
    internal static class NavigationParametersExtensions
    {
        /// <summary>
        /// The parameters of a screen that runs <paramref name="continuation"/> when the user
        /// leaves it (the framework update notice).
        /// </summary>
        public static NavigationParameters Continuing(Action continuation)
        {
            return UpdateFrameworkNagViewModel.CreateParameters(continuation);
        }
    }
}
