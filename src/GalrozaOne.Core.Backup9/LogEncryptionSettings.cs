/*
 * Holds a log path together with the key used to encrypt that log, and hands both back through
 * getters or a single out-parameter call.
 */
using GalrozaOne.Log;

/// <summary>
/// Archive unique descriptor
/// </summary>
internal sealed class LogEncryptionSettings
{
    /// <summary>
    /// The descriptor
    /// </summary>
    private readonly string descriptor;
    /// <summary>
    /// The archive log key
    /// </summary>
    private readonly LogEncryptionKey key;

    public LogEncryptionSettings(string descriptor, LogEncryptionKey key = null)
    {
        this.descriptor = descriptor;
        // With no key supplied, a key with no key bytes naming AES, CBC and PKCS7 is built, so
        // GetEncryptionKey never returns null.
        this.key = key ?? new LogEncryptionKey((byte[])null, "AES", "CBC", "PKCS7");
    }
    public string GetLogPath() => this.descriptor;

    public LogEncryptionKey GetEncryptionKey() => this.key;

    public void ExtractSettings(out string descriptor, out LogEncryptionKey key)
    {
        descriptor = this.GetLogPath();
        key = this.GetEncryptionKey();
    }
}
