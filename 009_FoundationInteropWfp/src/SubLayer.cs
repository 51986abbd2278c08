/*
 * Describes a WFP sublayer by its key and a weight from 0 to 65535; both can change only until the
 * sublayer is added. Session.AddSubLayer seals it by storing the owning session and provider, and
 * AddFilter then sends filters through that session under the provider's key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Foundation.Annotations;

namespace Foundation.Interop.Wfp
{
    public sealed class SubLayer : WfpObject
    {
        #region Fields
        private Guid _key = Guid.NewGuid();
        private Int32 _weight;
        #endregion
        #region Public Properties
        public Guid Key {
            get => this._key;
            set {
                if (this.IsSealed())
                    throw new InvalidOperationException("You can't modify sub layer key after it has been added.");
                this._key = value;
            }
        }
        public Int32 Weight {
            get => this._weight;
            set {
                this.ThrowIfSealed();
                // Checks the range before the value is stored; for example, 70000 or -1 throws,
                // while 65535 is accepted.
                if (value < UInt16.MinValue || value > UInt16.MaxValue) {
                    var message = String.Format(CultureInfo.InvariantCulture, "{0} must be in the range [{1}, {2}].", nameof(this.Weight), UInt16.MinValue, UInt16.MaxValue);
                    throw new ArgumentOutOfRangeException(nameof(value), message);
                }
                this._weight = value;
            }
        }
        #endregion
        #region Internal Properties
        internal Session Session { get; set; }
        internal WfpProvider Provider { get; set; }
        #endregion
        #region Public Methods
        public void AddFilter([NotNull] Filter filter)
        {
            Check.NotNull(filter, nameof(filter));
            // Works only after the sublayer has been added, since the call goes through the
            // session stored by Seal.
            this.Session.AddFilter(this, filter);
        }

        protected override Boolean IsSealed()
            => this.Session != null;
        #endregion

        #region Internal Methods
        /// <summary>
        /// Called by Session.AddSubLayer after the native add succeeds; setting Session is what
        /// makes IsSealed true.
        /// </summary>
        internal void Seal([NotNull] Session session, [NotNull] WfpProvider provider)
        {
            this.ThrowIfSealed();
            this.Session = session;
            this.Provider = provider;
        }
        #endregion
    }
}
