using System;
using Foundation.Annotations;

namespace Foundation.Common
{
    /// <summary>
    /// Names a feature toggle. Keys compare by their name, ordinally. Serializable, so it travels
    /// over the client's RPC to the VPN service.
    /// </summary>
    [Serializable]
    public sealed class FeatureKey : IEquatable<FeatureKey>
    {
        private readonly string _name;

        public FeatureKey([NotNull] string name)
        {
            _name = Check.NotEmpty(name, nameof(name));
        }

        public static implicit operator FeatureKey(string name) => name == null ? null : new FeatureKey(name);

        public static bool operator ==(FeatureKey left, FeatureKey right) => Equals(left, right);

        public static bool operator !=(FeatureKey left, FeatureKey right) => !Equals(left, right);

        public bool Equals(FeatureKey other) => !ReferenceEquals(other, null) && string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as FeatureKey);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(_name);

        public override string ToString() => _name;
    }
}
