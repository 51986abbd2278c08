/*
 * Disposable updater that starts checking, signals and reports update readiness, and runs updates.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Foundation.Update
{
    [PublicAPI]
    internal interface IUpdater : IDisposable
    {
        event EventHandler UpdateFileReady;

        Task Start(bool once);

        Task<bool> IsUpdateReady();

        Task RunUpdate();
    }
}
