namespace GalrozaOne.IO;

/// <summary>
/// Transport security enum
/// </summary>
public enum TransportSecurity
{
    /// <summary>
    /// None is 0, the value of an unset field.
    /// </summary>
    None,
    Tls,
}
