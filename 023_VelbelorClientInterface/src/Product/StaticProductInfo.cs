/*
 * Supplies IStaticProductInfo with a primary canonical name fixed at construction; ProductInstance
 * inherits the name from this class.
 */
using Foundation.Sdk;

namespace Velbelor.Client.Interface.Product
{
    internal class StaticProductInfo : IStaticProductInfo
    {
        private readonly string primaryCanonicalName;

        public StaticProductInfo()
        {
            primaryCanonicalName = "";
        }

        public string PrimaryCanonicalName
        {
            get { return primaryCanonicalName; }
        }
    }
}
