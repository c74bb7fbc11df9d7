using System;

namespace GalrozaOne.Information;

/// <summary>
///     Product
/// </summary>
public enum ChannelProduct
{
    /// <summary>
    /// Backup product
    /// </summary>
    Backup,
    /// <summary>
    /// Backup product for Windows
    /// </summary>
    BackupWindows,
    /// <summary>
    /// Backup product for Debian
    /// </summary>
    BackupDeb,
    /// <summary>
    /// Backup product for RedHat
    /// </summary>
    BackupRpm,
    /// <summary>
    /// Backup product for DSM
    /// </summary>
    BackupDsm,
    /// <summary>
    /// Backup product for QTS.
    /// </summary>
    BackupQts,
    /// <summary>
    /// Backup product for MacOS.
    /// </summary>
    BackupMacOS,
    /// <summary>
    /// File sender.
    /// </summary>
    Prilanix,
    /// <summary>
    /// NSE (Network Setup Engine).
    /// </summary>
    NUI,

    /// <summary>
    /// Unknown product
    /// </summary>
    Unknown = -1
}

/// <summary>
///     Build channel
/// </summary>
public enum ChannelBuild
{
    /// <summary>
    /// The stable
    /// </summary>
    Stable = 0,
    /// <summary>
    /// The testing
    /// </summary>
    Testing = 1,
    /// <summary>
    /// The unstable
    /// </summary>
    Unstable = 2
}

/// <summary>
///     Supported distribution OS
/// </summary>
public enum OSDistributionType
{
    /// <summary>
    /// The default
    /// </summary>
    Default,
    /// <summary>
    /// The debian
    /// </summary>
    Debian,
    /// <summary>
    /// The ubuntu
    /// </summary>
    Ubuntu,
    /// <summary>
    /// The deb, generic
    /// </summary>
    Deb,
    /// <summary>
    /// The RPM: RedHat, CentOS, SUSE, Fedora
    /// </summary>
    Rpm,
    /// <summary>
    /// DSM
    /// </summary>
    Dsm,
    /// <summary>
    /// QTS.
    /// </summary>
    Qts,
    /// <summary>
    /// WebAssembly.
    /// </summary>
    WebAssembly,
    /// <summary>
    /// Cloud to cloud.
    /// </summary>
    Cloud2Cloud
}

/// <summary>
///     OS kernel type
/// </summary>
public enum OSKernelType : uint
{
    /// <summary>
    /// OS Kernel is either unknown or irrelevant
    /// </summary>
    Default = 0,
    /// <summary>
    /// Win32
    /// </summary>
    Win32 = 1,
    /// <summary>
    /// Linux
    /// </summary>
    Linux = 2,
    /// <summary>
    /// MacOS
    /// </summary>
    MacOS = 3,
    /// <summary>
    /// Unspecified Unix
    /// </summary>
    Unix = 4,
    /// <summary>
    /// Browser.
    /// </summary>
    Browser = 5
}

/// <summary>
///     Processor architecture
/// </summary>
public enum ProcessorArchitecture
{
    /// <summary>
    /// Intel X86
    /// </summary>
    X86 = 0,
    /// <summary>
    /// ARM
    /// </summary>
    ARM = 5,
    /// <summary>
    /// IA64
    /// </summary>
    IA64 = 6,
    /// <summary>
    /// Intel X64
    /// </summary>
    X64 = 9,
    /// <summary>
    /// ARM 64 bits
    /// </summary>
    ARM64 = 12,
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = 0xFFFF
}

/// <summary>
///     Supported systems that require a setup
/// </summary>
[Flags]
public enum SystemSupportOptions
{
    /// <summary>
    /// No support option
    /// </summary>
    None = 0,

    /// <summary>
    /// The .NET 6 system
    /// </summary>
    DotNet6 = 1,

    /// <summary>
    /// unofficial .NET 6 port
    /// </summary>
    UnofficialDotNet6 = 2,

    /// <summary>
    /// The .NET 8 system
    /// </summary>
    DotNet8 = 4,

    /// <summary>
    /// unofficial .NET 8 port
    /// </summary>
    UnofficialDotNet8 = 8,

    /// <summary>
    ///     Reserved
    /// </summary>
    DotNet10 = 16,

    /// <summary>
    /// Each member is a distinct power of two, so several runtimes can be combined with OR; DotNet8
    /// | UnofficialDotNet8 gives 4 | 8 = 12. Each official runtime takes one bit and its unofficial
    /// port the next bit up, following DotNet6 (1) and UnofficialDotNet6 (2). So this value is 32,
    /// paired with the reserved DotNet10 (16). A new member must take the next unused power of two,
    /// 64, or it would overlap an existing flag and make combined values ambiguous when they are
    /// tested with HasFlag or a bitwise AND.
    /// </summary>
    UnofficialDotNet10 = 32
}

/// <summary>
///     Product branch type
/// </summary>
public enum ProductBranchType
{
    /// <summary>
    /// The release
    /// </summary>
    Release = 0,

    /// <summary>
    /// The trunk
    /// </summary>
    Trunk = 1,

    /// <summary>
    /// The branch
    /// </summary>
    Branch = 2
}
