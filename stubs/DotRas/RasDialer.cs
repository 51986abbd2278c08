// Stand-in for DotRas: dials a phonebook entry asynchronously with RasDial and its RasDialFunc2 callback.
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace DotRas
{
    public class StateChangedEventArgs : EventArgs
    {
        internal StateChangedEventArgs(RasConnectionState state, int errorCode, string errorMessage)
        {
            State = state;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public RasConnectionState State { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    public class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DialCompletedEventArgs(RasHandle handle, Exception error, bool cancelled, bool timedOut, bool connected)
            : base(error, cancelled, null)
        {
            Handle = handle;
            TimedOut = timedOut;
            Connected = connected;
        }

        public RasHandle Handle { get; private set; }
        public bool TimedOut { get; private set; }
        public bool Connected { get; private set; }
    }

    public class RasDialer : IDisposable
    {
        private readonly object _sync = new object();
        private NativeMethods.RasDialFunc2 _callback;
        private IntPtr _handle;
        private Timer _timeout;

        public string PhoneBookPath { get; set; }
        public string EntryName { get; set; }
        public NetworkCredential Credentials { get; set; }
        /// <summary>
        /// Without stored credentials only Credentials is used to log on.
        /// </summary>
        public bool AllowUseStoredCredentials { get; set; }
        /// <summary>
        /// Milliseconds until an unfinished dial is hung up and reported as timed out.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// The local interface to dial over; 0 lets Windows choose.
        /// </summary>
        public int InterfaceIndex { get; set; }
        public bool IsBusy { get; private set; }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public RasHandle DialAsync()
        {
            var parameters = new NativeMethods.RASDIALPARAMS
            {
                size = Marshal.SizeOf(typeof(NativeMethods.RASDIALPARAMS)),
                entryName = EntryName,
                userName = Credentials != null ? Credentials.UserName : null,
                password = Credentials != null ? Credentials.Password : null,
                domain = Credentials != null ? Credentials.Domain : null,
                interfaceIndex = InterfaceIndex
            };
            lock (_sync)
            {
                // Kept in a field so the collector does not take the callback while RAS holds it.
                _callback = OnDialState;
                IsBusy = true;
                IntPtr handle;
                int result = NativeMethods.RasDial(IntPtr.Zero, PhoneBookPath, ref parameters, 2, _callback, out handle);
                _handle = handle;
                if (result != NativeMethods.ERROR_SUCCESS)
                {
                    IsBusy = false;
                    if (handle != IntPtr.Zero) RasConnection.HangUp(handle);
                    NativeMethods.Check(result);
                }
                if (Timeout > 0)
                    _timeout = new Timer(_ => Complete(null, false, true, false), null, Timeout, System.Threading.Timeout.Infinite);
                return new RasHandle(handle);
            }
        }

        /// <summary>
        /// Hangs up a dial in progress; DialCompleted reports it as cancelled.
        /// </summary>
        public void DialAsyncCancel()
        {
            Complete(null, true, false, false);
        }

        private bool OnDialState(IntPtr callbackId, int subEntryId, IntPtr handle, int message, int state, int errorCode, int extendedErrorCode)
        {
            try
            {
                string errorMessage = errorCode != 0 ? NativeMethods.GetErrorString(errorCode) : null;
                var stateChanged = StateChanged;
                if (stateChanged != null)
                    stateChanged(this, new StateChangedEventArgs((RasConnectionState)state, errorCode, errorMessage));
                if (errorCode != 0)
                    Complete(new RasException(errorMessage), false, false, false);
                else if (state == (int)RasConnectionState.Connected)
                    Complete(null, false, false, true);
            }
            catch (Exception)
            {
                // Nothing may unwind into rasapi32.
            }
            return true;
        }

        /// <summary>
        /// Ends the dial once: a failed, cancelled or timed-out dial is hung up first.
        /// </summary>
        private void Complete(Exception error, bool cancelled, bool timedOut, bool connected)
        {
            IntPtr handle;
            lock (_sync)
            {
                if (!IsBusy) return;
                IsBusy = false;
                handle = _handle;
                if (_timeout != null) _timeout.Dispose();
                _timeout = null;
            }
            if (!connected && handle != IntPtr.Zero)
            {
                try { RasConnection.HangUp(handle); }
                catch (RasException) { }
            }
            var dialCompleted = DialCompleted;
            if (dialCompleted != null)
                dialCompleted(this, new DialCompletedEventArgs(new RasHandle(handle), error, cancelled, timedOut, connected));
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_timeout != null) _timeout.Dispose();
                _timeout = null;
            }
        }
    }
}
