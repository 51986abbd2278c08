/*
 * Says whether a state change is forced, and if so from which side.
 */
namespace Calmedor.ComLib;

public enum ConnectionStateForceMode
{
    None,
    Server,
    Client
}
