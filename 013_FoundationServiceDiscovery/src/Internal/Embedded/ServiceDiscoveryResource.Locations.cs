namespace Foundation.ServiceDiscovery.Internal.Embedded
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The locations that SectionsByVirtualLocation names whose embedded sections are not in the
    /// repository (only CR and USMCI are): each has an empty map, so their sections come from the
    /// sections embedded for every location, or from the discoverer's default.
    /// </summary>
    internal static partial class ServiceDiscoveryResource
    {
        private static IDictionary<string, RawSection> NoSections() => new Dictionary<string, RawSection>(StringComparer.OrdinalIgnoreCase);

        public static class OP { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class DZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AM { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AU { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AUADL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AUBNE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AUMEL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AUPER { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AUSYD { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BS { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BD { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BY { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class BG { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CAYMQ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CAYTO { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CAYVR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CO { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class HR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class KH { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class DK { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class EE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class EC { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class EG { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class FI { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class FR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class FRPAR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class GE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class GR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class DE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class HK { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class HU { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ID { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IM { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IS { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class IT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ITMIL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ITROM { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class JP { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class KG { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class KZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class LA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class LI { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class LT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class LU { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class LV { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ME { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class MC { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class MD { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class MT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class MX { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class MY { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class NL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class NO { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class NP { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class NZ { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PH { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PK { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class PT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class RO { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class RU { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class SG { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class KR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ES { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ESBCN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class SE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class SK { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class ZA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class CH { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class TH { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class TR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class TW { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class UA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class US { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USOPT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USATL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USBOS { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USCLT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USCHI { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USCOL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USDAL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USDEN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USHOU { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USIND { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USLAS { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USLAX { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USMIA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USEWR { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USNYC { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USORD { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USPHL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USPHX { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USPDX { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USSFO { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USSJC { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USSEA { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USSTL { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class USWAS { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class UY { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class AE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class GB { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class GBCVT { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class VE { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
        public static class VN { public static readonly IDictionary<string, RawSection> SectionByKey = NoSections(); }
    }
}
