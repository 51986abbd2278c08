using System.Collections.Generic;

namespace Foundation.Analytics.GA.Builder
{
    /// <summary>
    /// The parameters of one hit of the measurement protocol, starting with its type ("t").
    /// </summary>
    public abstract class HitBuilder
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        protected HitBuilder(string hitType)
        {
            Set("t", hitType);
        }

        internal IEnumerable<KeyValuePair<string, string>> Parameters => _parameters;

        internal HitBuilder Set(string name, string value)
        {
            _parameters[name] = value;
            return this;
        }
    }

    /// <summary>
    /// A screen view: the screen's name ("cd").
    /// </summary>
    public sealed class ScreenViewHitBuilder : HitBuilder
    {
        internal ScreenViewHitBuilder(string screenName)
            : base("screenview")
        {
            Set("cd", screenName);
        }
    }
}
