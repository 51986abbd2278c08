/*
 * Builds WebRequests for the update service. For any URI that is not a local file it appends a
 * fixed set of query arguments, taken from the product instance, the user status and the OS
 * version. On HTTP requests it also sets a user agent that embeds the OS and product versions. The
 * user agent string is built once, on first use, and reused for every later request.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Extensions;
using Foundation.Premium;
using Foundation.Sdk;

namespace Foundation.Update
{
    #region Class - UpdateRequestFactory

    internal sealed class UpdateRequestFactory : IUpdateRequestFactory
    {
        #region Fields - Private

        private readonly IProductInstance _productInstance;
        private readonly IUserStatus _userStatus;
        /// <summary>
        /// Cached by Lazy, so the product version is read on the first request rather than in the
        /// constructor, and later requests reuse that first string.
        /// </summary>
        private readonly Lazy<string> _userAgentLazy;

        private static readonly Version OsVersion = Environment.OSVersion.Version;

        #endregion

        #region Properties - Public

        public string UserAgent => _userAgentLazy.Value;

        #endregion

        #region Constructor

        public UpdateRequestFactory(IProductInstance productInstance, IUserStatus userStatus)
        {
            _productInstance = Check.NotNull(productInstance, nameof(productInstance));
            _userStatus = Check.NotNull(userStatus, nameof(userStatus));
            _userAgentLazy = new Lazy<string>(GetUserAgentString);
        }

        #endregion

        #region Methods - Private

        private string GetUserAgentString()
        {
            // ToString(2) keeps major.minor, so an OS version 10.0.19045.0 gives "10.0". The
            // product version must have at least three components, or ToString(3) throws.
            string osVersion = OsVersion.ToString(2);
            string version = _productInstance.Version.ToString(3);
            return $"Mozilla/5.0 (Windows NT {osVersion}; rv:22.0; v:{version}) Gecko/20100101 Firefox/22.0";
        }

        private Uri BuildUri(Uri uri)
        {
            // Local file URIs are returned untouched and get no query arguments.
            if (uri.IsFile)
            {
                return uri;
            }

            var builder = new UriBuilder(uri);
            // Port -1 makes UriBuilder leave the port out, so an https URI on port 443 comes back
            // without an explicit ":443" before the query arguments are added.
            if (builder.Uri.IsDefaultPort)
            {
                builder.Port = -1;
            }

            builder.AddQueryArgument("ver", _productInstance.Version);
            builder.AddQueryArgument("updver", 0);
            builder.AddQueryArgument("h", string.Empty);
            builder.AddQueryArgument("t", _productInstance.Channel.Value);
            builder.AddQueryArgument("isel", _userStatus.IsPremium ? 1 : 0);
            builder.AddQueryArgument("ostype", 1);
            builder.AddQueryArgument("osver", OsVersion.ToString(3));
            builder.AddQueryArgument("afu", _productInstance.DeviceHash.Value);
            return builder.Uri;
        }

        #endregion

        #region Methods - Public

        public WebRequest Create([NotNull] Uri url)
        {
            Check.NotNull(url, nameof(url));

            WebRequest request = WebRequest.Create(BuildUri(url));
            // Requests that are not HTTP, such as file requests, are returned without a user
            // agent.
            var httpWebRequest = request as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.UserAgent = _userAgentLazy.Value;
            }

            return request;
        }

        #endregion
    }

    #endregion
}
