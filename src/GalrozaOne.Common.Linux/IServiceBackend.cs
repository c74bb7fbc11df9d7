/// <summary>
/// Contract for the init-system backend that LinuxServiceController picks and queries.
/// </summary>
internal interface IServiceBackend
{
    bool QueryCanControl();
    bool QueryCanRestartOnError();
    Type GetServiceType();
    (string path, string[] args, bool self) PrepareServiceCommand(string serviceName, string action);
}
