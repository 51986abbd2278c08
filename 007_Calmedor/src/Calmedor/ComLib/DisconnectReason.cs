namespace Calmedor.ComLib;

/// <summary>
/// Explicit values keep reasons stable across versions; Generic is negative, outside the 0-based
/// range.
/// </summary>
public enum DisconnectReason
{
    Generic = -1,
    Exception = 0,
    User = 1,
    AuthFailed = 2,
    VpnDriverException = 3,
    SoftEtherDriverException = 4,
    SoftEtherConflictedInstallation = 5,
    SoftEtherMissedFiles = 6,
    Upgrade = 7,
    InvalidServerCertificate = 8,
    /// <summary>The tunnel could not be set up; Extra carries the command that repairs it.</summary>
    ConnectFailed = 9,
    /// <summary>The tunnel program did not start; Extra carries the command that was run.</summary>
    StartFailed = 10,
    ServiceFailed = 11,
    ConfigFailed = 12
}
