using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation.Common.Vpn
{
    /// <summary>
    /// A virtual location, named by its code (e.g. "us"), with the locations inside it.
    /// Locations with the same code are equal; Any (also Default) is the empty code, no particular
    /// location.
    /// </summary>
    public sealed partial class VpnLocation : IEquatable<VpnLocation>
    {
        public static readonly VpnLocation Any = new VpnLocation(string.Empty);

        public static readonly VpnLocation Default = Any;

        public VpnLocation(string code)
            : this(code, new string[0])
        {
        }

        public VpnLocation(string code, IEnumerable<string> subLocations)
        {
            Code = code ?? string.Empty;
            SubLocations = (subLocations ?? Enumerable.Empty<string>()).Select(x => new VpnLocation(x)).ToArray();
        }

        public string Code { get; }

        public IReadOnlyList<VpnLocation> SubLocations { get; }

        public bool IsDefined => Code.Length != 0;

        public bool Equals(VpnLocation other) => other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is VpnLocation other && Equals(other);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Code);

        public override string ToString() => Code;
    }
}
