namespace AdapterData {
    internal partial class PublicNetworkAdapter {
        public long GetTotalIn() {
            return 0L;
        }

        public long GetTotalOut() {
            return 0L;
        }

        public bool HasDefaultGateway() {
            return false;
        }

        public void ApplySettings() {
        }

        public void SetMtu(int mtu) {
        }
    }
}
