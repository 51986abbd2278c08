using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Vpn.Ipsec.Ras;

namespace Foundation.Vpn.Ipsec;

/// <summary>
/// Dials one entry through a RAS dialer of the factory and completes when the dial does:
/// with the connection's handle once connected, a VPN error when RAS reports one, or a
/// cancellation when the token cancels the dial.
/// </summary>
internal sealed class Dialer : IDisposable
{
    private readonly IDialer _dialer;

    public Dialer([NotNull] IRasFactory rasFactory)
    {
        _dialer = Check.NotNull(rasFactory, nameof(rasFactory)).CreateDialer();
    }

    public async Task<ConnectionHandle> DialAsync([NotNull] IEntry entry, [NotNull] NetworkCredential credential, CancellationToken cancellationToken)
    {
        var completion = new TaskCompletionSource<ConnectionHandle>(TaskCreationOptions.RunContinuationsAsynchronously);

        void OnDialCompleted(object sender, DialCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                completion.TrySetException(e.Error is RasException rasException ? rasException.ToVpnException() : e.Error);
            }
            else if (e.Cancelled)
            {
                completion.TrySetCanceled(cancellationToken);
            }
            else if (e.Connected)
            {
                completion.TrySetResult(e.Handle);
            }
        }

        void OnError(object sender, ErrorEventArgs e)
        {
            completion.TrySetException(e.GetException());
        }

        _dialer.DialCompleted += OnDialCompleted;
        _dialer.Error += OnError;
        try
        {
            try
            {
                _dialer.StartDial(entry, credential);
            }
            catch (RasException e)
            {
                throw e.ToVpnException();
            }

            using (cancellationToken.Register(_dialer.CancelDial))
            {
                return await completion.Task.ConfigureAwait(false);
            }
        }
        finally
        {
            _dialer.DialCompleted -= OnDialCompleted;
            _dialer.Error -= OnError;
        }
    }

    public void Dispose()
    {
        _dialer.Dispose();
    }
}
