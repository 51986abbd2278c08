/*
 * Holds three dates about a privacy policy update, fixed when the object is built. Only code in
 * this assembly can build one. Default sets all three dates to DateTimeOffset.MinValue, so it
 * compares earlier than any real date.
 */
using System;

namespace Vpn.Client.Services.PrivacyPolicyUpdate
{
  public sealed class PrivacyPolicyUpdateInfo
  {
    #region Constructors

    internal PrivacyPolicyUpdateInfo(DateTimeOffset enableDate, DateTimeOffset effectiveDate, DateTimeOffset lastShownDate)
    {
      EnableDate = enableDate;
      EffectiveDate = effectiveDate;
      LastShownDate = lastShownDate;
    }

    #endregion

    #region Properties

    public DateTimeOffset EnableDate { get; }

    public DateTimeOffset EffectiveDate { get; }

    public DateTimeOffset LastShownDate { get; }

    #endregion

    #region Fields

    /// <summary>
    /// Shared instance used when there is no real data. A check such as LastShownDate &lt;
    /// EffectiveDate is true for it.
    /// </summary>
    public static readonly PrivacyPolicyUpdateInfo Default = new PrivacyPolicyUpdateInfo(
      DateTimeOffset.MinValue, DateTimeOffset.MinValue, DateTimeOffset.MinValue);

    #endregion
  }
}
