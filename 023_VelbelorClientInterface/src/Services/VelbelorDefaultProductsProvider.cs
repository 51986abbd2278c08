/*
 * Supplies a fixed list of three subscription products through IDefaultProductsProvider: a
 * one-month plan, a twelve-month plan and a one-month trial. Each call builds new ProductInfo
 * objects whose ids, prices, savings text and web links come from
 * FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK calls, each keyed by its own number.
 */
using Vpn.Client.Services.Subscription;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace Velbelor.Client.Interface.Services
{
    public class VelbelorDefaultProductsProvider : IDefaultProductsProvider
    {
        /// <summary>
        /// NoInlining keeps the JIT from inlining this method into its callers, and every member in
        /// both files carries the same attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReadOnlyCollection<ProductInfo> GetDefaultProducts()
        {
            // Each call returns a new array, so a caller that changes an entry never affects
            // another caller's list. Entries come in this order: one-month, twelve-month, then the
            // one-month trial.
            return new ProductInfo[3]
            {
                new ProductInfo
                {
                    // On this one-month plan, PricePerMonth and PriceTotal use the same argument,
                    // 12166, so both prices are identical. SavePercent stays empty. The
                    // twelve-month entry below uses separate arguments for its two prices and has
                    // a savings value.
                    Id = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12140),
                    DurationMonths = 1,
                    PricePerMonth = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12166),
                    PriceTotal = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12166),
                    IsOptionTrial = false,
                    SavePercent = string.Empty,
                    LinkToWeb = new System.Uri(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12182))
                },
                new ProductInfo
                {
                    Id = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12254),
                    DurationMonths = 12,
                    PricePerMonth = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12278),
                    PriceTotal = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12292),
                    IsOptionTrial = false,
                    SavePercent = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12308),
                    LinkToWeb = new System.Uri(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12318))
                },
                new ProductInfo
                {
                    Id = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12390),
                    DurationMonths = 1,
                    PricePerMonth = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12426),
                    PriceTotal = OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12166),
                    IsOptionTrial = true,
                    SavePercent = string.Empty,
                    LinkToWeb = new System.Uri(OHLEINBPKGCFADMBGLHJGFFNGDHHPEEBLGLP.AGBEFAFKIBGIOHAHKCEDONLPOHEBDJGCNECG.FPOELELEPKHACOHJADHKFJFBGNGHBHFMJIFK(12434))
                }
            };
        }

        /// <summary>
        /// The constructor does nothing except call OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA.
        /// TrialController makes the same call first in both of its constructors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VelbelorDefaultProductsProvider()
        {
            KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ.INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ.OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA();
        }
    }
}
