using System;
using System.Threading;
using Calmedor.Common.Logging;
using Calmedor.ComLib;

namespace VpnConnections
{
    internal abstract partial class VpnConnectionBase
    {
        protected ILogger GetLogger()
        {
            return Logger;
        }

        /// <summary>
        /// Disconnected until a state is set.
        /// </summary>
        protected ConnectionState GetState()
        {
            return Volatile.Read(ref _state) == null ? ConnectionState.Disconnected : State;
        }

        protected void SetState(ConnectionState state)
        {
            Volatile.Write(ref _state, state);
        }

        /// <summary>
        /// Takes the new state and tells the connection.
        /// </summary>
        protected void RaiseStateChanged(ConnectionStateChanged args)
        {
            SetState(args.State);
            StateChanged?.Invoke(this, args);
        }

        public void AddStateChangedHandler(EventHandler<ConnectionStateChanged> handler)
        {
            StateChanged += handler;
        }

        public void RemoveStateChangedHandler(EventHandler<ConnectionStateChanged> handler)
        {
            StateChanged -= handler;
        }
    }
}
