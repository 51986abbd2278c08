/*
 * Split tunnel mode: off, or driven by a blacklist or whitelist of apps.
 */
namespace Calmedor.ComLib;

public enum SplitTunnelMode
{
    None,
    Blacklisted,
    Whitelisted
}
