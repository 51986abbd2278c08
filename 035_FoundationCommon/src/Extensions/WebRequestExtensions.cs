using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Extensions
{
    public static class WebRequestExtensions
    {
        /// <summary>
        /// Appends "name=value" (both escaped, the value in invariant culture) to the query.
        /// </summary>
        [NotNull]
        public static UriBuilder AddQueryArgument([NotNull] this UriBuilder builder, [NotNull] string name, object value)
        {
            Check.NotNull(builder, nameof(builder));
            Check.NotEmpty(name, nameof(name));

            var query = builder.Query.Length > 1 ? builder.Query.Substring(1) + "&" : string.Empty;
            builder.Query = query + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
            return builder;
        }

        /// <summary>
        /// Limits the request, and for HTTP each read or write of its streams, to the timeout.
        /// </summary>
        [NotNull]
        public static WebRequest WithTimeout([NotNull] this WebRequest request, TimeSpan timeout)
        {
            Check.NotNull(request, nameof(request));

            request.Timeout = (int) timeout.TotalMilliseconds;
            if (request is HttpWebRequest http)
            {
                http.ReadWriteTimeout = (int) timeout.TotalMilliseconds;
            }

            return request;
        }

        /// <summary>
        /// Downloads the response into the file. Over HTTP an existing file is resumed: only the
        /// bytes after its end are asked for and appended; a server that sends the whole content
        /// instead makes the file start over. Cancellation aborts the request.
        /// </summary>
        /// <exception cref="WebException">The request failed.</exception>
        public static async Task ResumeDownloadFile([NotNull] this WebRequest request, [NotNull] string path, CancellationToken cancellationToken)
        {
            Check.NotNull(request, nameof(request));
            Check.NotEmpty(path, nameof(path));

            var existing = new FileInfo(path);
            var http = request as HttpWebRequest;
            if (http != null && existing.Exists && existing.Length > 0)
            {
                http.AddRange(existing.Length);
            }

            using (cancellationToken.Register(request.Abort))
            {
                try
                {
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    using (var content = response.GetResponseStream())
                    {
                        var append = http != null && ((HttpWebResponse) response).StatusCode == HttpStatusCode.PartialContent;
                        using (var file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await content.CopyToAsync(file, 81920, cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                catch (WebException) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
        }
    }
}
