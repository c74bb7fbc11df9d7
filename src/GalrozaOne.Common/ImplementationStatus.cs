/// <summary>
/// Outcome of looking up the platform implementation of an interface (see PlatformProvider).
/// </summary>
public enum ImplementationStatus
{
    NotFound,
    Found,
    AmbiguousMatch,
}
