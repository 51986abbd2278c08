/*
 * Describes an IP address with its internet service provider and country code.
 */
using System.Net;
namespace Foundation.Networking.Web
{
    public interface IIPInformation
    {
        IPAddress Address { get; }
        string InternetServiceProvider { get; }
        string CountryCode { get; }
    }
}
