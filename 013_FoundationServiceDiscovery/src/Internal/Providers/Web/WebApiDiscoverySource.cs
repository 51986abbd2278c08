/*
 * Fetches service discovery sections by posting a JSON description of the requested sections to an
 * HTTP endpoint, then reading the "sections" object of the reply and publishing it on the event
 * bus. An HttpChannel is built on the current value of a cycling list of base endpoints. When a
 * query throws once its request is under way, the list moves to another endpoint, and a change
 * handler points the channel at that address for the next call. Every such query fills a report
 * with timing, server address and error details and hands it to the event tracker. Connectivity
 * changes recycle the channel, and with trace logging on a timer logs per-section request counts.
 */
namespace Foundation.ServiceDiscovery.Internal.Providers.Web
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Annotations;
    using Common;
    using Common.Data;
    using Common.Diagnostics;
    using Common.Events;
    using Common.IO;
    using Common.Security;
    using Common.Vpn;
    using Common.Web;
    using Embedded;
    using Extensions;
    using JetBrains.Annotations;
    using Networking;
    using NLog;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Premium;
    using Sdk;
    using Foundation.Tracking;

    /// <summary>
    /// Represents a service discovery document provider based on the Service Discovery HTTP API.
    /// </summary>
    internal sealed class WebApiDiscoverySource : IServiceDiscoverySource
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan StatisticsTimerPeriod = TimeSpan.FromMinutes( 1.0 );

        /// <summary>
        /// The endpoint list passes through Shuffle before the cycler takes it. Value is the
        /// endpoint in use, and Cycle, called after each failed query, moves to another one and
        /// raises the change handled by HandleBaseEndpointValueChanged.
        /// </summary>
        private readonly CyclingValueProvider<Uri> _baseEndpointCycler = new CyclingValueProvider<Uri>( ServiceDiscoveryResource.ServiceDiscoveryEndpoints.AsReadOnly().Shuffle() );
        private readonly HttpChannel _channel;
        private readonly IDisposable _configurationChangePropagator;
        private readonly Timer _statisticsTimer;
        /// <summary>
        /// Per-section-key request counts. They are filled only when trace logging is on, and
        /// HandleStatisticsTimerTick drains them on each tick.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _statistics = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Initializes a new <see cref="WebApiDiscoverySource"/> instance.
        /// </summary>
        /// <param name="product">
        /// The product instance information.
        /// </param>
        /// <param name="networkEvents">
        /// Network-trapped events.
        /// </param>
        /// <param name="eventTracker">
        /// The meta event tracker.
        /// </param>
        /// <param name="userStatus">
        /// The current user status service.
        /// </param>
        /// <param name="eventBus">
        /// The intrinsic event bus.
        /// </param>
        /// <param name="reportFactory">
        /// The service discovery report factory.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when another required argument is passed a null reference.
        /// </exception>
        public WebApiDiscoverySource( [NotNull] IProductInstance product, [NotNull] INetworkEvents networkEvents, [NotNull] IMetaEventTracker eventTracker, [NotNull] IUserStatus userStatus, [NotNull] IEventBus eventBus, [NotNull] IServiceDiscoveryReportFactory reportFactory )
        {
            Product = Check.NotNull( product, nameof(product) );
            NetworkEvents = Check.NotNull( networkEvents, nameof(networkEvents) );
            EventTracker = Check.NotNull( eventTracker, nameof(eventTracker) );
            UserStatus = Check.NotNull( userStatus, nameof(userStatus) );
            EventBus = Check.NotNull( eventBus, nameof(eventBus) );
            ReportFactory = Check.NotNull( reportFactory, nameof(reportFactory) );

            // Settings shared by every query on this channel: a 15-second timeout, a 128 KiB
            // payload cap, JSON as the accepted media type and a 5-second idle limit.
            var parameters = new ChannelParameters
                             {
                                 Timeout = TimeSpan.FromSeconds( 15.0 ),
                                 MaxPayloadSize = 128 * 1024, // 128 KiB
                                 AcceptedMediaType = MediaType.Json,
                                 MaxIdleTime = TimeSpan.FromSeconds( 5.0 ),
                                 CertificateValidator = CertificateValidator.CreateDefaultPredicate( typeof(WebApiDiscoverySource) )
                             };

            // The channel starts on the cycler's current endpoint, and the observer registered
            // next keeps it in step whenever Cycle changes the value. Dispose checks the returned
            // subscription for null before releasing it.
            _channel = new HttpChannel( _baseEndpointCycler.Value, parameters );
            _baseEndpointCycler.TryObserveValueChanged( HandleBaseEndpointValueChanged, out _configurationChangePropagator );

            NetworkEvents.ConnectivityChanged += HandleConnectivityChanged;

            // The timer is created only if trace logging is enabled at construction time; it first
            // fires after one minute and then every minute. Otherwise the field stays null, which
            // is why Dispose uses a null-conditional call.
            if (Logger.IsTraceEnabled)
            {
                _statisticsTimer = new Timer( HandleStatisticsTimerTick, null, StatisticsTimerPeriod, StatisticsTimerPeriod );
            }
        }

        private IProductInstance Product { get; }
        private INetworkEvents NetworkEvents { get; }
        private IMetaEventTracker EventTracker { get; }
        private IUserStatus UserStatus { get; }
        private IEventBus EventBus { get; }
        private IServiceDiscoveryReportFactory ReportFactory { get; }

        /// <exception cref="FormatException">
        /// Thrown when an invalid timestamp is passed.
        /// </exception>
        private static JToken CreateRequestMetadata( [NotNull] SectionMetadata section )
        {
            // A section that already carries a non-null token is sent as-is. A missing token or a
            // JSON null falls back to an id/timestamp object built from the section.
            JToken target = section.Token;

            if ((target != null) && (target.Type != JTokenType.Null))
            {
                return target;
            }

            string id = section.Id;
            TimeOffset timestamp = section.GeneratedAt;
            // A missing GeneratedAt becomes timestamp 0, so a section with id "x" and no timestamp
            // yields {"id":"x","timestamp":0}.
            long s = (timestamp != null) ? timestamp.ToUnixTimeSeconds() : 0L;

            // Format: {"id" : "...", "timestamp" : xxxxxx}
            return new JObject { ["id"] = id, ["timestamp"] = s };
        }

        /// <exception cref="FormatException">
        /// Thrown when an invalid timestamp is passed.
        /// </exception>
        private static string BuildRequestBody( [NotNull] IEnumerable<SectionMetadata> sections )
        {
            var document = new JObject();

            foreach (SectionMetadata section in sections)
            {
                // Each section key becomes one property of a single JSON object. JObject.Add
                // throws ArgumentException if two sections share a key.
                document.Add( section.Key, CreateRequestMetadata( section ) );
            }

            // Serialized without whitespace, for example {"k":{"id":"x","timestamp":0}} for one
            // section keyed "k".
            return document.ToString( Formatting.None );
        }

        /// <summary>
        /// Releases the resources used by this <see cref="WebApiDiscoverySource"/> instance.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing comes first, so a connectivity change raised during disposal does not
            // try to recycle a channel that is being disposed.
            NetworkEvents.ConnectivityChanged -= HandleConnectivityChanged;

            if (_configurationChangePropagator != null)
            {
                _configurationChangePropagator.Dispose();
            }

            _channel.Dispose();

            _statisticsTimer?.Dispose();
            // The cycler is released last, after the subscription that forwards its value changes
            // has been disposed.
            _baseEndpointCycler.Dispose();
        }

        /// <summary>
        /// Asynchronously requests the backing service to query for a number of sections.
        /// </summary>
        /// <param name="virtualLocation">
        /// The location where the device is being simulated from.
        /// </param>
        /// <param name="items">
        /// The items to be queried.
        /// </param>
        /// <param name="cancellationToken">
        /// The query cancellation token.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when another required argument is passed a null reference.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the query was canceled.
        /// </exception>
        /// <exception cref="ServiceDiscoveryException">
        /// Thrown when the service discovery operation could not be performed successfully.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown when some internal service discovery error happens.
        /// </exception>
        public async Task<ICollection<Section>> QuerySections( [NotNull] VpnLocation virtualLocation, [NotNull] IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken )
        {
            Check.NotNull( virtualLocation, nameof(virtualLocation) );
            Check.NotNull( items, nameof(items) );
            cancellationToken.ThrowIfCancellationRequested();

            cancellationToken.ThrowIfCancellationRequested();
            // Building the body happens before the try blocks. A FormatException from a bad
            // timestamp therefore neither cycles the endpoint nor tracks a report.
            string body = BuildRequestBody( items );

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace( CultureInfo.InvariantCulture, "Issuing request '{0}'", body );
            }

            // StringContent defaults to a text/plain content type, so the header is replaced with
            // the JSON media type before sending.
            var content = new StringContent( body );
            content.Headers.ContentType = MediaType.Json;

            cancellationToken.ThrowIfCancellationRequested();
            // The URI stays null until the request object exists. The generic handler below
            // therefore reads its parts with null-conditional access.
            Uri uri = null;

            #region METRICS

            // The report starts with zero duration and the "connect" reason. ServerDomain comes
            // from the channel's base address until the request's absolute URI replaces it.
            ValueStopwatch stopwatch = ValueStopwatch.StartNew();
            IServiceDiscoveryReport report = ReportFactory.Create();
            report.Duration = TimeDuration.Zero;
            report.Reason = "connect";
            report.ServerDomain = _channel.BaseAddress.Authority;
            var notes = new DynamicBag();

            // Add requested caches to the metric notes
            foreach (SectionMetadata item in items)
            {
                // The notes record every requested key with its token, which may be null, so the
                // tracked report shows what was asked for.
                notes.Add( item.Key, item.Token );
            }

            report.Notes = notes;

            #endregion

            try
            {
                try
                {
                    JToken document;

                    // The relative URI holds only the query string built from product and location
                    // data. request.AbsoluteUri then gives the full address used for metrics and
                    // error reporting.
                    using (HttpChannelRequest request = _channel.CreateRequest( HttpMethod.Post, new Uri( BuildQuery( virtualLocation ), UriKind.Relative ), content ))
                    {
                        uri = request.AbsoluteUri;

                        #region METRICS

                        report.ServerDomain = uri.Authority;

                        #endregion

                        try
                        {
                            HttpChannelResponse response = await request.Invoke( cancellationToken ).ConfigureAwait( false );
                            response.EnsureSuccessStatusCode();

                            #region METRICS

                            // The remote endpoint is recorded only when the response metadata
                            // carries one.
                            IPEndPoint endpoint = response.Metadata.RemoteEndPoint;

                            if (endpoint != null)
                            {
                                report.ServerIP = endpoint.Address;
                                report.ServerPort = endpoint.Port;
                            }

                            #endregion

                            document = await response.ReadAsJson( cancellationToken ).ConfigureAwait( false );
                        }

                        #region METRICS

                        finally
                        {
                            // Setting the duration in finally makes it cover both the invoke and
                            // the body read, whether they complete or throw. Success and failure
                            // reports thus both carry elapsed time.
                            report.Duration = stopwatch.Elapsed;
                        }

                        #endregion
                    }

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace( CultureInfo.InvariantCulture, "Document:{0}{1}", Environment.NewLine, document );

                        // Counting runs only under trace logging. AddOrUpdate stores 1 for a new
                        // key and increments an existing one, so two queries for "k" within a
                        // minute give 2.
                        foreach (string item in items.Select( i => i.Key ))
                        {
                            _statistics.AddOrUpdate( item, 1, ( s, i ) => i + 1 );
                        }
                    }

                    // The reply must be a JSON object with an object-typed "sections" property.
                    // Anything else raises FileFormatException, which the catch below records as a
                    // protocol error.
                    if (document.Type != JTokenType.Object)
                    {
                        throw new FileFormatException( uri, string.Format( CultureInfo.InvariantCulture, "Invalid document token type ({0})", document.Type ) );
                    }

                    JToken sections = ((JObject)document)["sections"];

                    if (sections == null || sections.Type != JTokenType.Object)
                    {
                        string message = string.Format( CultureInfo.InvariantCulture, "Document is missing required property '{0}' or it has invalid type", "sections" );
                        throw new FileFormatException( uri, message );
                    }

                    // Sections are published before being returned. PublishSectionsUpdate ignores
                    // a disposed bus but rethrows other failures, which reach the outer generic
                    // handler with the report's error category left unset.
                    Section[] discoveredSections = ServiceDiscoveryDocument.EnumerateSections((JObject)sections).ToArray();
                    await PublishSectionsUpdate( discoveredSections, cancellationToken ).ConfigureAwait( false );
                    return discoveredSections;
                }
                catch (OperationCanceledException)
                {
                    #region METRICS

                    report.ErrorCategory = ServiceDiscoveryError.Connect;

                    // The caller's token tells the two cases apart. If it was not cancelled, the
                    // OperationCanceledException came from elsewhere, such as the channel's own
                    // timeout, and is recorded as "timeout".
                    report.ErrorCode = cancellationToken.IsCancellationRequested
                        ? "canceled"
                        : "timeout";

                    #endregion

                    throw;
                }
                catch (HttpChannelException exception)
                {
                    ResponseMetadata metadata = exception.ResponseMetadata;

                    #region METRICS

                    IPEndPoint remote = metadata.RemoteEndPoint;

                    if (remote != null)
                    {
                        report.ServerIP = remote.Address;
                        report.ServerPort = remote.Port;
                    }

                    report.ErrorCategory = ServiceDiscoveryError.Connect;
                    // The error code comes from the response metadata's exception when present,
                    // otherwise from the innermost exception. A WebException gives its status
                    // name, a TimeoutException gives "timeout", and anything else gives its
                    // message. The same code becomes the message of the thrown
                    // ServiceDiscoveryException.
                    Exception baseException = ((metadata.Exception) ?? exception.GetBaseException());

                    switch (baseException)
                    {
                        case WebException web:
                            report.ErrorCode = web.Status.ToString();
                            break;
                        case TimeoutException _:
                            report.ErrorCode = "timeout";
                            break;
                        default:
                            report.ErrorCode = baseException.Message;
                            break;
                    }

                    throw new ServiceDiscoveryException( report.ErrorCode, exception );

                    #endregion
                }
                catch (FileFormatException exception)
                {
                    #region METRICS

                    // Malformed replies are classed as Protocol errors, separate from the Connect
                    // category used for transport failures and cancellation.
                    report.ErrorCategory = ServiceDiscoveryError.Protocol;
                    report.ErrorCode = exception.Message;

                    #endregion

                    throw new ServiceDiscoveryException( exception.Message, exception );
                }
                finally
                {
                    // NOTE: In all cases we need to track a service discovery event.
                    // If request was successful, we calculate request duration and add it to a service discovery event.
                    // If request fails due to some issue (timeouts, protocol exceptions etc.), service discovery event 
                    // will contain a description of a failure with error category and message/code.
                    EventTracker.Track( report );
                }
            }
            catch (OperationCanceledException)
            {
                // Each handler of this outer try moves the cycler to another endpoint before
                // rethrowing, so the next query goes to a different base address. Only exceptions
                // that are neither cancellation nor ServiceDiscoveryException are also passed to
                // ExceptionPolicy, along with the request URI parts.
                _baseEndpointCycler.Cycle();
                throw;
            }
            catch (ServiceDiscoveryException)
            {
                _baseEndpointCycler.Cycle();
                throw;
            }
            catch (Exception exception)
            {
                ExceptionPolicy.ReportException( new ExceptionInfo( exception )
                                                 {
                                                     ["source"] = uri,
                                                     ["authority"] = uri?.Authority,
                                                     ["local_path"] = uri?.LocalPath,
                                                     ["query"] = uri?.Query
                                                 } );

                _baseEndpointCycler.Cycle();
                throw;
            }
        }

        private void HandleStatisticsTimerTick( [CanBeNull] object state )
        {
            // Iterating over a snapshot of the keys lets entries be removed during the loop.
            // Removing each key as it is logged makes every tick report only the requests counted
            // since the previous tick.
            foreach (string item in _statistics.Keys.ToImmutableArray())
            {
                _statistics.TryRemove( item, out int count );
                Logger.Trace( "Section '{0}' was requested {1} time(s) in the last minute.", item, count );
            }
        }

        private void HandleConnectivityChanged( [NotNull] object sender, [NotNull] EventArgs args )
        {
            // Wait blocks the thread raising the connectivity event until the channel's recycle
            // task finishes. A failure of that task surfaces there as an AggregateException.
            _channel.Recycle().Wait();
        }

        private void HandleBaseEndpointValueChanged( [NotNull] object sender, [NotNull] ValueEventArgs<Uri> e )
        {
            // The cycler's new endpoint becomes the channel's base address, so requests created
            // afterwards resolve against it.
            _channel.UpdateBaseAddress( e.Value );
        }

        private string BuildQuery( [NotNull] VpnLocation location )
        {
            return string.Format( CultureInfo.InvariantCulture, "?platform=windows&channel={0}&brand={1}&version={2}&hash={3}&vl={4}&package={5}", UrlUtility.UrlEncode( Product.ServiceDiscoveryChannel?.Value ), UrlUtility.UrlEncode( Product.Brand.ToLowerInvariant() ), Product.Version.ToString( 3 ), UrlUtility.UrlEncode( Product.DeviceHash.Value ), UrlUtility.UrlEncode( location.Code ), UserStatus.IsPremium ? "elite" : "free" );
        }

        private async Task PublishSectionsUpdate( [NotNull] Section[] discoveredSections, CancellationToken publishCancellationToken )
        {
            try
            {
                // A disposed bus is logged and ignored, so the query still returns its sections.
                // Any other publish failure is logged and then rethrown into QuerySections.
                await EventBus.PublishAsync( new SectionsArrivedEvent( discoveredSections ), publishCancellationToken ).ConfigureAwait( false );
            }
            catch (ObjectDisposedException exception)
            {
                Logger.Error( exception, "{0}: Failed to publish sections update.", nameof(PublishSectionsUpdate) );
            }
            catch (Exception exception)
            {
                Logger.Error( exception, "{0}: Failed to publish sections update.", nameof(PublishSectionsUpdate) );
                throw;
            }
        }
    }
}
