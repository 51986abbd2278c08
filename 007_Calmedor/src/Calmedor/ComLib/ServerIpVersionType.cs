/*
 * Preferred IP version for the server. IPv4 is 2 and IPv6 is 23, the same values as
 * AddressFamily.InterNetwork and InterNetworkV6, so a cast between the two enums maps them
 * directly.
 */
namespace Calmedor.ComLib;

using System.ComponentModel.DataAnnotations;

public enum ServerIpVersionType
{
    [Display(Name = "Auto")] Auto = 0,
    [Display(Name = "IPv4")] IPv4 = 2,
    [Display(Name = "IPv6")] IPv6 = 23
}
