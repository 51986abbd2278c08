/*
 * Plain, settable model of one purchasable product that the UI can bind to. It is either filled
 * field by field or copied once from an RPC Product, which flattens the nested Duration and Price
 * objects into simple properties.
 */
using System;
using Foundation.Annotations;
using Foundation.Common.Rpc.Subscription;

namespace Vpn.Client.Services.Subscription
{
  public sealed class ProductInfo
  {
    #region Constructors

    /// <summary>
    /// Leaves every property at its default: null strings and Uri, zero months and false.
    /// </summary>
    public ProductInfo()
    {
    }

    /// <summary>
    /// Copies values only once. Later changes to product are not reflected here.
    /// </summary>
    public ProductInfo([NotNull] Product product)
    {
      Check.NotNull(product, nameof(product));

      Id = product.Id;
      IsOptionTrial = product.IsOptinTrial;
      DurationMonths = product.Duration.Months;
      PricePerMonth = product.Price.PerMonth;
      PriceTotal = product.Price.Total;
      SavePercent = product.SavePercent;
      LinkToWeb = product.LinkToWeb;
    }

    #endregion

    #region Properties

    public string Id { get; set; }

    public int DurationMonths { get; set; }

    public string PriceTotal { get; set; }

    public string PricePerMonth { get; set; }

    public bool IsOptionTrial { get; set; }

    public string SavePercent { get; set; }

    public Uri LinkToWeb { get; set; }

    #endregion
  }
}
