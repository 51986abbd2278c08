/*
 * Sends a one-time tracking POST and remembers the outcome. TryTrackAsync does nothing when
 * tracking is turned off or a true result is already stored. Otherwise it posts the JSON body and
 * writes the result to the data container. A false result is also stored, which does not block a
 * retry on the next call. Track turns network, HTTP and parsing failures into false, so they never
 * reach the caller.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Serialization;
using Foundation.Common.Web;
using Foundation.Sdk;
using JetBrains.Annotations;
using NLog;

namespace Vpn.Client.Services.Tracking.Kochava
{
  internal sealed class KochavaService
  {
    #region Constants

    private const string KochavaStorageKey = "KochavaTrack";

    private static readonly Uri KochavaApiEndpoint = new Uri("https://control.kochava.com/track/json");

    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    #endregion

    #region Fields

    private readonly KochavaInfo _kochavaInfo;

    #endregion

    #region Constructors

    public KochavaService(
      [NotNull] IDataContainer dataContainer,
      [NotNull] IProductInstance productInstance,
      [NotNull] KochavaInfo kochavaInfo)
    {
      _kochavaInfo = kochavaInfo;

      DataContainer = dataContainer;
      ProductInstance = productInstance;
    }

    #endregion

    #region Properties

    private IDataContainer DataContainer { get; }

    private IProductInstance ProductInstance { get; }

    #endregion

    #region Public methods

    public async Task<bool> TryTrackAsync()
    {
      if (!_kochavaInfo.IsEnabled)
      {
        return false; // Do not track
      }

      bool isTracked;
      // Only a stored true skips the request. A missing key or a stored false both lead to a new
      // attempt.
      if (DataContainer.TryRead(KochavaStorageKey, out isTracked) &&
          isTracked)
      {
        return false; // Do not track
      }

      var isTrackSucceeded = await Track();
      try
      {
        // A failure to write is logged, and the result is still returned. The next call will then
        // send the request again.
        DataContainer.Write(KochavaStorageKey, isTrackSucceeded);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Failed to store Kochava tracking result to the data contrainer");
      }

      return isTrackSucceeded;
    }

    #endregion

    #region Non-public methods

    private async Task<bool> Track()
    {
      var requestBody = CreateRequestBody();

      // Each attempt creates and disposes its own client, request and content.
      using (var httpClient = new HttpClient())
      using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, KochavaApiEndpoint))
      using (var requestContent = new ByteArrayContent(requestBody))
      {
        requestMessage.Headers.ExpectContinue = false; // EXPECT header may not be accepted by some proxies
        requestMessage.Headers.Accept.ParseAdd("application/json");
        // If the user agent cannot be parsed, the error is logged and the request is still sent
        // without that header.
        if (!requestMessage.Headers.UserAgent.TryParseAdd(HttpHeaderUtility.SystemUserAgent))
        {
          Logger.Error(
            CultureInfo.InvariantCulture,
            "Failed to set User-Agent header value to '{0}'",
            HttpHeaderUtility.SystemUserAgent);
        }
        requestMessage.Content = requestContent;
        try
        {
          using (var response = await httpClient.SendAsync(requestMessage))
          {
            // Any non-2xx status gives false without reading the body.
            if (!response.IsSuccessStatusCode)
            {
              Logger.Error("Kochava track request failed");
              return false;
            }

            var trackResult = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(trackResult))
            {
              Logger.Error("Kochava tracker returned empty response");
              return false;
            }

            var trackResponse = ObjectFormatter.FromJson<KochavaResponse>(trackResult);
            // Only exactly 1 counts as success. For example, 0 or 2 gives false, and a JSON parse
            // error falls into the catch below.
            return trackResponse.Success == 1;
          }
        }
        catch (Exception ex)
        {
          // Covers send, read and parse failures. Building the request body happens before the
          // try, so its exceptions are not caught here.
          Logger.Error(ex, "Failed to send Kochava track request");
          return false;
        }
      }
    }

    private byte[] CreateRequestBody()
    {
      // Combines the product instance with the configured app id and encodes the JSON as UTF-8.
      var data = new KochavaRequest(ProductInstance, _kochavaInfo.KochavaAppId);
      var json = ObjectFormatter.FormatToJson(data);
      return Encoding.UTF8.GetBytes(json);
    }

    #endregion
  }
}
