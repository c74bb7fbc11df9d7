namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Current <see cref="AgentStatus"/> step
/// </summary>
public enum AgentStatusStep {
    /// <summary>
    /// Loading
    /// </summary>
    Loading,

    /// <summary>
    /// Loaded
    /// </summary>
    Loaded,

    /// <summary>
    /// Setting-up
    /// </summary>
    SettingUp,

    /// <summary>
    /// Initializing
    /// </summary>
    Initializing,

    /// <summary>
    /// Loading account
    /// </summary>
    LoadingAccount,

    /// <summary>
    /// Checking data key
    /// </summary>
    CheckingDataKey,

    /// <summary>
    /// Creating log writer
    /// </summary>
    CreatingLogWriter,

    /// <summary>
    /// Creating request handler
    /// </summary>
    CreatingRequestHandler,

    /// <summary>
    /// Checking obfuscation/key assignation
    /// </summary>
    CheckingObfuscation,

    /// <summary>
    /// Loading configuration
    /// </summary>
    LoadingConfiguration,

    /// <summary>
    /// Checking CDP sessions
    /// </summary>
    CheckingCDPSessions,

    /// <summary>
    /// Creating messaging server
    /// </summary>
    CreatingMessagingServer,

    /// <summary>
    /// Running
    /// </summary>
    Running,
}
