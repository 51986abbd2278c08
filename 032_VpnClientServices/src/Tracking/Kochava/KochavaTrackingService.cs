/*
 * Startup hook that starts tracking when the app initializes, without delaying initialization.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Vpn.Client.Infrastructure.Initialization;

namespace Vpn.Client.Services.Tracking.Kochava
{
  internal sealed class KochavaTrackingService : IInitializable
  {
    #region Fields

    private readonly KochavaService _kochavaService;

    #endregion

    #region Constructors

    public KochavaTrackingService([NotNull] KochavaService kochavaService)
    {
      Check.NotNull(kochavaService, nameof(kochavaService));

      _kochavaService = kochavaService;
    }

    #endregion

    #region Public methods

    public void Initialize()
    {
      // Runs on the thread pool and is not awaited. The bool result is discarded, so Initialize
      // returns before the request finishes.
      Task.Run(_kochavaService.TryTrackAsync);
    }

    #endregion
  }
}
