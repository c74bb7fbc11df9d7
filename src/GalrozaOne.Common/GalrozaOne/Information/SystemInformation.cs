/*
 * Stores an operating system description as an immutable value: kernel, Linux distribution,
 * version, server flag, service pack, two processor architectures, and an optional ID and model.
 * It converts that value to and from a compact literal string such as "WS6.1SP1.0_x64". GetLiteral
 * writes the literal and ParseLiteral reads it back through one regex, so the letter and
 * architecture tables on both sides must stay in step for round trips to hold. The same fields
 * produce readable names through GetSystemName and its per-platform helpers. SupportInformation
 * picks a per-platform table of dates and .NET option flags. Equality and hashing cover all nine
 * fields.
 */
namespace GalrozaOne.Information
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Text;
    using Utility;

    /// <summary>
    /// System information class
    /// </summary>
    [DebuggerDisplay("{Kernel}/{ID??Distribution.ToString()} {SystemVersion} SP{ServicePack} {ProcessorArchitecture} {ID} {Model}")]
    [DataContract(Name = nameof(SystemInformation))]
    public sealed class SystemInformation : ILiteralParameter, ILiteralParameterFactory
    {
        /// <summary>
        /// The default
        /// </summary>
        public static readonly SystemInformation Default = new SystemInformation(OSKernelType.Default, OSDistributionType.Default, new Version(0, 0), false, new Version(0, 0), ProcessorArchitecture.Unknown, ProcessorArchitecture.Unknown);

        /// <summary>
        /// When the literal is written, the kernel chooses the leading letter. For Linux the
        /// distribution chooses it instead; for every other kernel the distribution is not
        /// consulted.
        /// </summary>
        private readonly OSKernelType kernel;
        /// <summary>
        /// Only read under the Linux kernel, where it picks the literal letter, the name formatter
        /// and the support table. Parsing sets it to Default for the letters Z, W and M.
        /// </summary>
        private readonly OSDistributionType distribution;
        /// <summary>
        /// Written after ':' in the literal, and for the letter X it also decides the distribution
        /// on parsing. The regex ends the ID at the first '~', so an ID containing '~' does not
        /// survive a round trip.
        /// </summary>
        private readonly string id;
        /// <summary>
        /// Written after '~' as the last literal part; the regex gives it everything to the end of
        /// the string.
        /// </summary>
        private readonly string model;
        /// <summary>
        /// Encoded as an 'S' directly after the kernel letter. For Windows it switches both the
        /// display name and the support table to the server variants.
        /// </summary>
        private readonly bool isServer;
        /// <summary>
        /// Written with Version.ToString, so the literal keeps however many components the instance
        /// has; 10.0.17763 stays three parts.
        /// </summary>
        private readonly Version systemVersion;
        /// <summary>
        /// A value of 0.0 stands for no service pack: GetLiteral leaves it out, and parsing an
        /// absent SP group yields 0.0 again.
        /// </summary>
        private readonly Version servicePack;
        /// <summary>
        /// Written after '_' in the literal; parsing requires it, using "?" for Unknown.
        /// </summary>
        private readonly ProcessorArchitecture processorArchitecture;
        /// <summary>
        /// Written after '/' only when it differs from processorArchitecture; parsing copies
        /// processorArchitecture into it when absent, so equal values round-trip.
        /// </summary>
        private readonly ProcessorArchitecture localProcessorArchitecture;


        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInformation"/> class.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <param name="distribution">The distribution.</param>
        /// <param name="systemVersion">The system version.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        /// <param name="servicePack">The service pack.</param>
        /// <param name="processorArchitecture">The processor architecture.</param>
        /// <param name="localProcessorArchitecture">The local processor architecture.</param>
        /// <param name="id">The ID.</param>
        /// <param name="model">The model.</param>
        public SystemInformation(OSKernelType kernel, OSDistributionType distribution, Version systemVersion, bool isServer, Version servicePack, ProcessorArchitecture processorArchitecture, ProcessorArchitecture localProcessorArchitecture, string? id = null, string? model = null)
        {
            this.localProcessorArchitecture = localProcessorArchitecture;
            this.processorArchitecture = processorArchitecture;
            this.servicePack = servicePack;
            this.systemVersion = systemVersion;
            this.isServer = isServer;
            this.kernel = kernel;
            this.distribution = distribution;
            // Only the constructor passes the ID through TrimQuotes; the ID init accessor stores
            // its value unchanged.
            this.id = id?.TrimQuotes();
            this.model = model;
        }

        /// <summary>
        /// Copies all nine fields from an already built instance; FromLiteral uses it to return the
        /// parsed value.
        /// </summary>
        private SystemInformation(SystemInformation a)
        {
            localProcessorArchitecture = a.localProcessorArchitecture;
            processorArchitecture = a.processorArchitecture;
            servicePack = a.servicePack;
            systemVersion = a.systemVersion;
            isServer = a.isServer;
            kernel = a.kernel;
            distribution = a.distribution;
            id = a.id;
            model = a.model;
        }

        #region Literalization

        /// <summary>
        /// The literal expression
        /// </summary>
        static readonly Regex LiteralExpression = RegexFactory.Create(@"^(?<type>Z|W|D|S|X|M|Q|U|P|R)(?<server>S?)(?<version>.*?)(SP(?<sp>.*?))?_(?<arch>(x86|IA64|x64|ARM|ARM64|\?))(/(?<localArch>(x86|IA64|x64|ARM|ARM64|\?)))?(:(?<id>([^\~]*)))?(\~(?<model>(.*)))?$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the literal.
        /// </summary>
        /// <value>
        /// The literal.
        /// </value>
        [DataMember(Name = "Literal")]
        public string Literal
        {
            // The getter rebuilds the string from the fields on every read. Literal is the only
            // member marked DataMember, so the serialized form of the whole object is this one
            // string.
            get => GetLiteral();
            // The init accessor parses and overwrites all nine fields. In an object initializer,
            // properties set after Literal win and those set before it are replaced.
            init
            {
                // Throws ArgumentException carrying the offending text when the regex does not
                // match.
                var x = ParseLiteralOrThrow(value);
                localProcessorArchitecture = x.localProcessorArchitecture;
                processorArchitecture = x.processorArchitecture;
                servicePack = x.servicePack;
                systemVersion = x.systemVersion;
                isServer = x.isServer;
                kernel = x.kernel;
                distribution = x.distribution;
                id = x.id;
                model = x.model;
            }
        }

        /// <summary>
        /// Gets the kernel.
        /// </summary>
        /// <value>The kernel.</value>
        public OSKernelType Kernel { get => kernel; init => kernel = value; }

        /// <summary>
        /// Gets the distribution.
        /// </summary>
        /// <value>The distribution.</value>
        public OSDistributionType Distribution { get => distribution; init => distribution = value; }

        /// <summary>
        /// Gets the ID (if Linux)
        /// </summary>
        /// <value>The ID.</value>
        public string? ID { get => id; init => id = value; }

        /// <summary>
        /// Gets the model (if NAS)
        /// </summary>
        /// <value>The model.</value>
        public string? Model { get => model; init => model = value; }


        /// <summary>
        /// Gets a value indicating whether this instance is server.
        /// </summary>
        /// <value><c>true</c> if this instance is server; otherwise, <c>false</c>.</value>
        public bool IsServer { get => isServer; init => isServer = value; }

        /// <summary>
        /// Gets the system version.
        /// </summary>
        /// <value>
        /// The system version.
        /// </value>
        public Version SystemVersion { get => systemVersion; init => systemVersion = value; }

        /// <summary>
        /// Gets the service pack.
        /// </summary>
        /// <value>
        /// The service pack.
        /// </value>
        public Version ServicePack { get => servicePack; init => servicePack = value; }

        /// <summary>
        /// Gets the processor architecture.
        /// </summary>
        /// <value>
        /// The processor architecture.
        /// </value>
        public ProcessorArchitecture ProcessorArchitecture { get => processorArchitecture; init => processorArchitecture = value; }

        /// <summary>
        /// Gets the local processor architecture.
        /// </summary>
        /// <value>
        /// The local processor architecture.
        /// </value>
        public ProcessorArchitecture LocalProcessorArchitecture { get => localProcessorArchitecture; init => localProcessorArchitecture = value; }

        /// <summary>
        /// Gets the literal.
        /// </summary>
        /// <returns></returns>
        public string GetLiteral()
        {
            // Parts are appended in the order the regex expects: kernel letter, optional S,
            // version, optional SP, '_' and architecture, optional '/' and local architecture,
            // optional ':' and ID, optional '~' and model. Example: Win32 server, version 6.1,
            // service pack 1.0, X64 for both architectures gives "WS6.1SP1.0_x64".
            var literal = new StringBuilder();
            literal.Append(GetKernelLiteral());
            if (IsServer)
                literal.Append('S');
            literal.Append(SystemVersion);
            // The literal keeps the pack when either Major or Minor is nonzero, whereas
            // GetServicePack shows it only for a nonzero Major.
            if (ServicePack.Major != 0 || ServicePack.Minor != 0)
                literal.Append($"SP{ServicePack}");
            literal.Append($"_{GetArchitectureLiteral(ProcessorArchitecture)}");
            if (LocalProcessorArchitecture != ProcessorArchitecture)
                literal.Append($"/{GetArchitectureLiteral(LocalProcessorArchitecture)}");
            // Each part is written only when not null. An empty ID still writes ':', and it parses
            // back as an empty string rather than null because the group succeeds.
            if (ID != null)
                literal.Append($":{ID}");
            if (Model != null)
                literal.Append($"~{Model}");
            return literal.ToString();
        }

        /// <summary>
        /// Maps the kernel, and for Linux the distribution, to the first letter of the literal.
        /// Kernel values other than Default, Win32, MacOS and Linux throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetKernelLiteral()
        {
            string type;
            switch (Kernel)
            {
                case OSKernelType.Default:
                    type = "Z";
                    break;
                case OSKernelType.Win32:
                    type = "W";
                    break;
                case OSKernelType.MacOS:
                    type = "M";
                    break;
                case OSKernelType.Linux:
                    // Deb and Rpm get P and R. Any other distribution, including Default, is
                    // written as X, which on parsing derives the distribution again from the ID.
                    switch (Distribution)
                    {
                        case OSDistributionType.Debian: type = "D"; break;
                        case OSDistributionType.Ubuntu: type = "U"; break;
                        case OSDistributionType.Dsm: type = "S"; break;
                        case OSDistributionType.Qts: type = "Q"; break;
                        case OSDistributionType.Deb: type = "P"; break;
                        case OSDistributionType.Rpm: type = "R"; break;
                        default: type = "X"; break;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return type;
        }

        /// <summary>
        /// These spellings must match the architecture alternatives in LiteralExpression and the
        /// checks in ParseArchitecture. Unlike GetArchitecture, which is used for display, X64 is
        /// written "x64" and Unknown is written "?".
        /// </summary>
        private static string GetArchitectureLiteral(ProcessorArchitecture processorArchitecture)
        {
            string literal;
            switch (processorArchitecture)
            {
                case ProcessorArchitecture.X86:
                    literal = "x86";
                    break;
                case ProcessorArchitecture.IA64:
                    literal = "IA64";
                    break;
                case ProcessorArchitecture.X64:
                    literal = "x64";
                    break;
                case ProcessorArchitecture.ARM:
                    literal = "ARM";
                    break;
                case ProcessorArchitecture.ARM64:
                    literal = "ARM64";
                    break;
                case ProcessorArchitecture.Unknown:
                    literal = "?";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(processorArchitecture));
            }
            return literal;
        }

        /// <summary>
        /// Returns null when the regex does not match; otherwise it builds a new instance through
        /// the public constructor.
        /// </summary>
        private static SystemInformation? ParseLiteral(string? literal)
        {
            // The version group is lazy, so it stops at the first "SP" or "_". For example,
            // "W6.1SP1_x86/x64" gives type W, version "6.1", sp "1", arch x86 and localArch x64.
            var match = LiteralExpression.Match(literal!);
            if (!match.Success)
                return null;
            // Success is checked so that a missing ':' or '~' leaves ID or model null, while a
            // separator with nothing after it yields an empty string.
            var id = match.Groups["id"].Success ? match.Groups["id"].Value : null;
            var model = match.Groups["model"].Success ? match.Groups["model"].Value : null;
            (OSKernelType kernel, OSDistributionType distribution) b;
            switch (match.Groups["type"].Value)
            {
                case "Z":
                    b = (OSKernelType.Default, OSDistributionType.Default);
                    break;
                case "W":
                    b = (OSKernelType.Win32, OSDistributionType.Default);
                    break;
                case "M":
                    b = (OSKernelType.MacOS, OSDistributionType.Default);
                    break;
                case "D":
                    b = (OSKernelType.Linux, OSDistributionType.Debian);
                    break;
                case "U":
                    b = (OSKernelType.Linux, OSDistributionType.Ubuntu);
                    break;
                case "P":
                    b = (OSKernelType.Linux, OSDistributionType.Deb);
                    break;
                case "R":
                    b = (OSKernelType.Linux, OSDistributionType.Rpm);
                    break;
                case "S":
                    b = (OSKernelType.Linux, OSDistributionType.Dsm);
                    break;
                case "Q":
                    b = (OSKernelType.Linux, OSDistributionType.Qts);
                    break;
                case "X":
                    // For example, an ID of "Ubuntu-22" contains "ubuntu", which gives Ubuntu.
                    // GetLiteral then writes the letter U, so the text changes on a round trip but
                    // the parsed value compares equal.
                    b = (OSKernelType.Linux, ParseLinuxID(id));
                    break;
                default:
                    throw new ArgumentException("type");
            }
            (OSKernelType, OSDistributionType) t = b;
            var kernel = t.Item1;
            var distribution = t.Item2;

            // The server flag is true only when the optional group captured exactly "S".
            var isServer = match.Groups["server"].Value == "S";
            var version = match.Groups["version"].Value;
            // An empty version gives 0.0, matching Default. Otherwise Version(string) needs at
            // least two numeric components, so a bare "10" throws ArgumentException.
            var systemVersion = version.IsNullOrEmpty() ? new Version(0, 0) : new Version(version);
            var servicePack = ParseServicePack(match.Groups["sp"].Value);
            var processorArchitecture = ParseArchitecture(match.Groups["arch"].Value);
            // Without a '/' part the local architecture copies the main one, mirroring GetLiteral,
            // which omits it when they are equal.
            var localProcessorArchitecture = (match.Groups["localArch"].Value).IsNullOrEmpty()
                ? processorArchitecture
                : ParseArchitecture(match.Groups["localArch"].Value);
            // Because this goes through the public constructor, a parsed ID is passed through
            // TrimQuotes as well.
            return new SystemInformation(kernel, distribution, systemVersion, isServer, servicePack, processorArchitecture, localProcessorArchitecture, id, model);
        }

        /// <summary>
        /// Null gives Default. An ID containing "ubuntu" in any letter case gives Ubuntu. Every
        /// other ID also gives Default, so letter X never produces Debian, Deb, Rpm, Dsm or Qts.
        /// </summary>
        private static OSDistributionType ParseLinuxID(string? id)
        {
            switch (id)
            {
                case null:
                    return OSDistributionType.Default;
            }
            if (id.Contains("ubuntu", StringComparison.OrdinalIgnoreCase))
                return OSDistributionType.Ubuntu;
            return OSDistributionType.Default;
        }

        /// <summary>
        /// Version(string) needs at least major.minor, so "1" throws ArgumentException and the
        /// catch turns it into 1.0. "2.1" parses directly, and empty text gives 0.0. Non-numeric
        /// text still ends in an exception from Version or int.Parse, which is not caught here.
        /// </summary>
        private static Version ParseServicePack(string major)
        {
            Version servicePack;
            if (major.IsNullOrEmpty())
                servicePack = new Version(0, 0);
            else
            {
                try
                {
                    servicePack = new Version(major);
                }
                catch (ArgumentException)
                {
                    servicePack = new Version(int.Parse(major), 0);
                }
            }
            return servicePack;
        }

        /// <summary>
        /// On no match it throws ArgumentException with the message "literal" and the input stored
        /// in Data under the key "literal".
        /// </summary>
        private static SystemInformation ParseLiteralOrThrow(string? literal) => ParseLiteral(literal) ?? throw new ArgumentException(nameof(literal)) { Data = { [nameof(literal)] = literal } };

        /// <summary>
        /// Creates an instance from a literal.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns>The instance, or <c>null</c> if the literal is empty</returns>
        public static SystemInformation? FromLiteral(string? literal)
        {
            // Null or empty input returns null instead of throwing; any other text that does not
            // match throws.
            if (literal.IsNullOrEmpty())
                return null;
            return new SystemInformation(ParseLiteralOrThrow(literal));
        }

        /// <summary>
        /// Compares with NoCaseEquals against the same spellings GetArchitectureLiteral writes. Any
        /// other text, including "?", falls through to Unknown.
        /// </summary>
        private static ProcessorArchitecture ParseArchitecture(string literal)
        {
            if (literal.NoCaseEquals("x86")) return ProcessorArchitecture.X86;
            if (literal.NoCaseEquals("IA64")) return ProcessorArchitecture.IA64;
            if (literal.NoCaseEquals("x64")) return ProcessorArchitecture.X64;
            if (literal.NoCaseEquals("ARM")) return ProcessorArchitecture.ARM;
            if (literal.NoCaseEquals("ARM64")) return ProcessorArchitecture.ARM64;
            return ProcessorArchitecture.Unknown;
        }

        #endregion
        #region Factory

        /// <summary>
        /// Static interface implementation that forwards to FromLiteral, so an empty literal yields
        /// null here too, despite the non-nullable return type.
        /// </summary>
        static ILiteralParameter ILiteralParameterFactory.FromLiteral(string literal) => FromLiteral(literal);

        #endregion
        #region Serialization

        /// <summary>
        /// Gets the serialized parameter.
        /// </summary>
        /// <returns></returns>
        public string ToLiteralParameter()
        {
            // Produces the same string as GetLiteral and the Literal getter.
            return GetLiteral();
        }
        #endregion

        #region Equals

        /// <summary>
        /// Compares all nine fields. Versions go through the static object.Equals, so two null
        /// versions count as equal, and distinct Version objects with the same components are equal
        /// by Version.Equals.
        /// </summary>
        private bool Equals(SystemInformation other) => Kernel == other.Kernel && Distribution == other.Distribution && ID == other.ID && Model == other.Model && IsServer == other.IsServer && Equals(SystemVersion, other.SystemVersion) && Equals(ServicePack, other.ServicePack) && ProcessorArchitecture == other.ProcessorArchitecture && LocalProcessorArchitecture == other.LocalProcessorArchitecture;

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns><c>true</c> if equal; otherwise, <c>false</c>.</returns>
        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The class is sealed, so the type comparison only admits other SystemInformation
            // instances before the cast.
            return obj.GetType() == GetType() && Equals((SystemInformation)obj);
        }

        /// <summary>
        /// The GetHashCode
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so equal instances get equal hashes.
            // HashCode is seeded per process, so these values should not be stored.
            var hashCode = new HashCode();
            hashCode.Add(Kernel);
            hashCode.Add(Distribution);
            hashCode.Add(ID);
            hashCode.Add(Model);
            hashCode.Add(IsServer);
            hashCode.Add(SystemVersion);
            hashCode.Add(ServicePack);
            hashCode.Add(ProcessorArchitecture);
            hashCode.Add(LocalProcessorArchitecture);
            return hashCode.ToHashCode();
        }
        #endregion

        /// <summary>
        /// Short platform name from GetSystemName. For the Default kernel that returns no name, so
        /// the fallback is the kernel enum name, or the distribution enum name when a distribution
        /// is set.
        /// </summary>
        public string OSName => GetSystemName(this).name
            ?? (Distribution == OSDistributionType.Default ? Kernel.ToString()
            : Distribution.ToString());

        /// <summary>
        /// Full display name with version, code name and architecture, built by GetOS.
        /// </summary>
        public string DisplayName => GetOS(this);

        /// <summary>
        /// Gets the full operating system.
        /// </summary>
        /// <returns></returns>
        public static string GetOS(SystemInformation systemInformation)
        {
            // Uses the per-platform pretty name when there is one. Otherwise it falls back to
            // kernel and Major.Minor plus service pack and architecture; Default gives "Default
            // 0.0" because the pack and the Unknown architecture add nothing.
            var name = GetSystemName(systemInformation).pretty
                       ?? WithServicePackAndLocalProcessorArchitecture($"{systemInformation.Kernel} {systemInformation.SystemVersion.Major}.{systemInformation.SystemVersion.Minor}", systemInformation);
            return name;
        }

        /// <summary>
        /// Returns a short name and a pretty name. A kernel outside Win32, Linux and MacOS gets the
        /// default tuple with both null, and callers handle that with ??.
        /// </summary>
        private static (string? name, string? pretty) GetSystemName(SystemInformation a)
        {
            switch (a.Kernel)
            {
                case OSKernelType.Win32:
                    return ("Windows", GetWindowsName(a));
                case OSKernelType.Linux:
                    return GetLinuxName(a);
                case OSKernelType.MacOS:
                    return ("macOS", GetMacOSName(a));
            }
            return default!;
        }

        /// <summary>
        /// Servers branch off first. Client names are matched on major and minor, with 10.0 split
        /// by build. Example: 6.1 with service pack 1.0 on X64 gives "Windows 7 SP1 AMD64".
        /// </summary>
        private static string GetWindowsName(SystemInformation a)
        {
            if (a.IsServer)
                return GetWindowsServerName(a);

            string name;
            switch (a.SystemVersion)
            {
                // Matches Major 5 with any minor.
                case { Major: 5 }:
                    name = "Windows XP";
                    break;
                case { Major: 6, Minor: 0 }:
                    name = "Windows Vista";
                    break;
                case { Major: 6, Minor: 1 }:
                    name = "Windows 7";
                    break;
                case { Major: 6, Minor: 2 }:
                    name = "Windows 8";
                    break;
                case { Major: 6, Minor: 3 }:
                    name = "Windows 8.1";
                    break;
                // For example, 10.0.19045 is above every bound up to 19044 and falls to the
                // default, giving "Windows 10 version 22H2". A two-part 10.0 has Build -1, so it
                // also lands here and is named version 1507.
                case { Major: 10, Minor: 0, Build: < 22000 }:
                    name = $"Windows 10 version {GetWindowsDecodedVersion(a.SystemVersion.Build).number}";
                    break;
                case { Major: 10, Minor: 0 }:
                    // Reached only for builds from 22000 up; for example, 22631 becomes "Windows
                    // 11 version 23H2".
                    name = $"Windows 11 version {GetWindows11DecodedVersion(a.SystemVersion.Build).number}";
                    break;
                default:
                    name = $"Windows {a.SystemVersion.Major}.{a.SystemVersion.Minor}";
                    break;
            }
            return WithServicePackAndLocalProcessorArchitecture(name, a);
        }

        /// <summary>
        /// Cases are tested top-down, so the first upper bound not below the build wins: 19042
        /// gives "20H2", and anything past 19044 gives "22H2". Only the first tuple element is used
        /// in this file.
        /// </summary>
        private static (string number, string name, string edition) GetWindowsDecodedVersion(int a)
        {
            switch (a)
            {
                case <= 10240: return ("1507", "Threshold 1", "Initial Update");
                case <= 10586: return ("1511", "Threshold 2", "November Update");
                case <= 14393: return ("1607", "Redstone 1", "Anniversary Update");
                case <= 15063: return ("1703", "Redstone 2", "Creators Update");
                case <= 16299: return ("1709", "Redstone 3", "Fall Creators Update");
                case <= 17134: return ("1803", "Redstone 4", "April 2018 Update");
                case <= 17763: return ("1809", "Redstone 5", "October 2018 Update");
                case <= 18362: return ("1903", "19H1", "May 2019 Update");
                case <= 18363: return ("1909", "19H2", "November 2019 Update");
                case <= 19041: return ("2004", "20H1", "May 2020 Update");
                case <= 19042: return ("20H2", "20H2", "October 2020 Update");
                case <= 19043: return ("21H1", "21H1", "May 2021 Update");
                case <= 19044: return ("21H2", "21H2", "November 2021 Update");
                default: return ("22H2", "22H2", "Late 2022 Update");
            }
        }

        /// <summary>
        /// Same top-down scheme for Windows 11 builds: 22621 gives 22H2, 26100 gives 24H2, 26200
        /// gives 25H2, and anything above 26300 gives 26H2.
        /// </summary>
        private static (string number, string name, string edition) GetWindows11DecodedVersion(int a)
        {
            switch (a)
            {
                case <= 22000: return ("21H2", "21H2", "");
                case <= 22621: return ("22H2", "22H2", "2022 Update");
                case <= 22631: return ("23H2", "23H2", "2023 Update");
                case <= 26100: return ("24H2", "24H2", "2024 Update");
                case <= 26300: return ("25H2", "25H2", "2025 Update");
                default: return ("26H2", "26H2", "2026 Update");
            }
        }

        /// <summary>
        /// Debian, Ubuntu, Dsm and Qts have their own formatters. Deb, Rpm and Default share
        /// GetOtherLinuxName, and the short name for them is "Linux".
        /// </summary>
        private static (string? name, string? pretty) GetLinuxName(SystemInformation a)
        {
            switch (a.Distribution)
            {
                case OSDistributionType.Debian: return ("Debian", GetDebianName(a));
                case OSDistributionType.Ubuntu: return ("Ubuntu", GetUbuntuName(a));
                case OSDistributionType.Dsm: return ("DSM", GetDsmName(a));
                case OSDistributionType.Qts: return ("QTS", GetQtsName(a));
                default: return ("Linux", GetOtherLinuxName(a));
            }
        }

        /// <summary>
        /// Combines the ID with Major.Minor and the display architecture; for example, ID "abc",
        /// version 1.2 and X64 give "abc 1.2 AMD64".
        /// </summary>
        private static string GetOtherLinuxName(SystemInformation a)
        {
            return WithLocalProcessorArchitecture(string.IsNullOrEmpty(a.ID)
                    ? $"Linux/{a.ID} {a.SystemVersion.Major}.{a.SystemVersion.Minor}"
                    : $"{a.ID} {a.SystemVersion.Major}.{a.SystemVersion.Minor}", a);
        }

        /// <summary>
        /// Parts are joined with single spaces and empty ones dropped. Version 7.2 on X64 with
        /// model M gives "DSM 7.2 AMD64 (M)"; an Unknown architecture and a null model simply
        /// disappear.
        /// </summary>
        private static string GetDsmName(SystemInformation a)
        {
            return WithLocalProcessorArchitecture(new[]
            {
                $"DSM {a.SystemVersion}",
                GetArchitecture(a.ProcessorArchitecture),
                a.Model == null ? null : $"({a.Model})",
            });
        }

        /// <summary>
        /// The build number comes from the service pack fields, zero-padded to four, two and two
        /// digits; for example, pack 5.1.2 gives "build 00050102".
        /// </summary>
        private static string GetQtsName(SystemInformation a)
        {
            var servicePack = a.ServicePack;
            return WithLocalProcessorArchitecture(new[]
            {
                $"QTS {a.SystemVersion} build {servicePack.Major:D4}{servicePack.Minor:D2}{servicePack.Build:D2}",
                GetArchitecture(a.ProcessorArchitecture),
                a.Model == null ? null : $"({a.Model})",
            });
        }

        /// <summary>
        /// The code name depends on Major only, and anything outside 6 to 15 becomes "Sid".
        /// Example: 12.5 on ARM64 gives "Debian 12.5 “Bookworm” ARM64".
        /// </summary>
        private static string? GetDebianName(SystemInformation a)
        {
            string? code;
            switch (a.SystemVersion.Major)
            {
                case 6:
                    code = "Squeeze";
                    break;
                case 7:
                    code = "Wheezy";
                    break;
                case 8:
                    code = "Jessie";
                    break;
                case 9:
                    code = "Stretch";
                    break;
                case 10:
                    code = "Buster";
                    break;
                case 11:
                    code = "Bullseye";
                    break;
                case 12:
                    code = "Bookworm";
                    break;
                case 13:
                    code = "Trixie";
                    break;
                case 14:
                    code = "Forkie";
                    break;
                case 15:
                    code = "Duke";
                    break;
                default:
                    code = "Sid";
                    break;
            }

            return WithLocalProcessorArchitecture(new[]
            {
                $"Debian {a.SystemVersion.Major}.{a.SystemVersion.Minor}",
                PrettyVersionName(code, "“", "”"),
                GetArchitecture(a.ProcessorArchitecture),
            });
        }

        /// <summary>
        /// Code names need an exact major and minor pair. The minor is formatted with two digits,
        /// so version 22.4 is shown as "Ubuntu 22.04", followed by LTS when flagged, the quoted
        /// code name and the architecture.
        /// </summary>
        private static string? GetUbuntuName(SystemInformation a)
        {
            string? code;
            switch (a)
            {
                case { SystemVersion.Major: 16, SystemVersion.Minor: 4 }:
                    code = "Xenial Xerus";
                    break;
                case { SystemVersion.Major: 16, SystemVersion.Minor: 10 }:
                    code = "Yakkety Yak";
                    break;
                case { SystemVersion.Major: 17, SystemVersion.Minor: 4 }:
                    code = "Zesty Zapus";
                    break;
                case { SystemVersion.Major: 17, SystemVersion.Minor: 10 }:
                    code = "Artful Aardvark";
                    break;
                case { SystemVersion.Major: 18, SystemVersion.Minor: 4 }:
                    code = "Bionic Beaver";
                    break;
                case { SystemVersion.Major: 18, SystemVersion.Minor: 10 }:
                    code = "Cosmic Cuttlefish";
                    break;
                case { SystemVersion.Major: 19, SystemVersion.Minor: 4 }:
                    code = "Disco Dingo";
                    break;
                case { SystemVersion.Major: 19, SystemVersion.Minor: 10 }:
                    code = "Eoan Ermine";
                    break;
                case { SystemVersion.Major: 20, SystemVersion.Minor: 4 }:
                    code = "Focal Fossa";
                    break;
                case { SystemVersion.Major: 20, SystemVersion.Minor: 10 }:
                    code = "Groovy Gorilla";
                    break;
                case { SystemVersion.Major: 21, SystemVersion.Minor: 4 }:
                    code = "Hirsute Hippo";
                    break;
                case { SystemVersion.Major: 21, SystemVersion.Minor: 10 }:
                    code = "Impish Indri";
                    break;
                case { SystemVersion.Major: 22, SystemVersion.Minor: 4 }:
                    code = "Jammy Jellyfish";
                    break;
                case { SystemVersion.Major: 22, SystemVersion.Minor: 10 }:
                    code = "Kinetic Kudu";
                    break;
                case { SystemVersion.Major: 23, SystemVersion.Minor: 4 }:
                    code = "Lunar Lobster";
                    break;
                case { SystemVersion.Major: 23, SystemVersion.Minor: 10 }:
                    code = "Mantic Minotaur";
                    break;
                case { SystemVersion.Major: 24, SystemVersion.Minor: 4 }:
                    code = "Noble Numbat";
                    break;
                case { SystemVersion.Major: 24, SystemVersion.Minor: 10 }:
                    code = "Oracular Oriole";
                    break;
                case { SystemVersion.Major: 25, SystemVersion.Minor: 4 }:
                    code = "Plucky Puffin";
                    break;
                case { SystemVersion.Major: 25, SystemVersion.Minor: 10 }:
                    code = "Questing Quokka";
                    break;
                case { SystemVersion.Major: 26, SystemVersion.Minor: 4 }:
                    code = "Resolute Raccoon";
                    break;
                case { SystemVersion.Major: 26, SystemVersion.Minor: 10 }:
                    code = "Stonking Stingray";
                    break;
                default:
                    code = null;
                    break;
            }

            // The LTS tag comes from the LongTermSupport value of the support entry, so a change
            // to GetUbuntuVersionInformation also changes whether "LTS" appears here.
            var isLTS = GetUbuntuVersionInformation(a.SystemVersion).LongTermSupport.HasValue;

            return WithLocalProcessorArchitecture(new[]
            {
                $"Ubuntu {a.SystemVersion.Major}.{a.SystemVersion.Minor:00}",
                isLTS ? "LTS" : null,
                PrettyVersionName(code, "“", "”"),
                GetArchitecture(a.ProcessorArchitecture),
            });
        }

        /// <summary>
        /// Returns null for a null or empty name so that the joining step drops it; otherwise the
        /// name is wrapped in pre and post.
        /// </summary>
        private static string? PrettyVersionName(string? name, string pre, string post)
        {
            if (name.IsNullOrEmpty()) return null;
            return pre + name + post;
        }

        /// <summary>
        /// Joins only the non-empty parts with single spaces, so a missing code name, a missing
        /// model or the empty Unknown architecture leaves no gaps.
        /// </summary>
        private static string WithLocalProcessorArchitecture(string[] a)
        {
            return string.Join(" ", a.Where(g => !g.IsNullOrEmpty()));
        }

        /// <summary>
        /// 10.x versions get a moniker by major and minor; from 11 on, by major alone. Example:
        /// 10.10 on X64 gives "OS X Yosemite 10.10 AMD64".
        /// </summary>
        private static string GetMacOSName(SystemInformation a)
        {
            string? moniker;
            switch (a.SystemVersion.Major, a.SystemVersion.Minor)
            {
                case (10, 2): moniker = "Jaguar"; break;
                case (10, 3): moniker = "Panther"; break;
                case (10, 4): moniker = "Tiger"; break;
                case (10, 5): moniker = "Leopard"; break;
                case (10, 6): moniker = "Snow Leopard"; break;
                case (10, 7): moniker = "Lion"; break;
                case (10, 8): moniker = "Mountain Lion"; break;
                case (10, 9): moniker = "Mavericks"; break;
                case (10, 10): moniker = "Yosemite"; break;
                case (10, 11): moniker = "El Capitan"; break;
                case (10, 12): moniker = "Sierra"; break;
                case (10, 13): moniker = "High Sierra"; break;
                case (10, 14): moniker = "Mojave"; break;
                case (10, 15): moniker = "Catalina"; break;

                case (11, _): moniker = "Big Sur"; break;
                case (12, _): moniker = "Monterey"; break;
                case (13, _): moniker = "Ventura"; break;
                case (14, _): moniker = "Sonoma"; break;
                case (15, _): moniker = "Sequoia"; break;
                case (26, _): moniker = "Tahoe"; break;

                case (27, _): moniker = "Golden Gate"; break;

                default:
                    moniker = null;
                    break;
            }

            string name;
            var v = a.SystemVersion;
            // Under Major 10, minors up to 7 are "Mac OS X", up to 11 are "OS X", and the rest are
            // "macOS". Every other major, including 0, is "macOS".
            if (v is { Major: 10 })
                switch (v.Minor)
                {
                    case <= 7: name = "Mac OS X"; break;
                    case <= 11: name = "OS X"; break;
                    default: name = "macOS"; break;
                }
            else
                name = "macOS";

            return WithLocalProcessorArchitecture(new[]
            {
                name,
                PrettyVersionName(moniker, "", ""),
                a.SystemVersion.ToString(),
                GetArchitecture(a.ProcessorArchitecture),
            });
        }

        /// <summary>
        /// Major 5 matches any minor. Within 10.0 the first build bound is inclusive and the others
        /// exclusive: 17763 gives 2019, 20348 gives 2022, and 26100 gives 2025. Unlisted versions
        /// get the plain "Windows Server".
        /// </summary>
        private static string GetWindowsServerName(SystemInformation a)
        {
            string name;
            switch (a.SystemVersion)
            {
                case { Major: 5 }: name = "Windows Server 2003"; break;
                case { Major: 6, Minor: 0 }: name = "Windows Server 2008"; break;
                case { Major: 6, Minor: 1 }: name = "Windows Server 2008 R2"; break;
                case { Major: 6, Minor: 2 }: name = "Windows Server 2012"; break;
                case { Major: 6, Minor: 3 }: name = "Windows Server 2012 R2"; break;
                case { Major: 10, Minor: 0, Build: <= 17134 }: name = "Windows Server 2016"; break;
                case { Major: 10, Minor: 0, Build: < 20348 }: name = "Windows Server 2019"; break;
                case { Major: 10, Minor: 0, Build: < 26100 }: name = "Windows Server 2022"; break;
                case { Major: 10, Minor: 0 }: name = "Windows Server 2025"; break;
                default: name = $"Windows Server"; break;
            }
            return WithServicePackAndLocalProcessorArchitecture(name, a);
        }

        /// <summary>
        /// Appends " SP" with the pack's Major and then the display form of ProcessorArchitecture,
        /// skipping either part when it is empty.
        /// </summary>
        private static string WithServicePackAndLocalProcessorArchitecture(string a, SystemInformation b) => a + WithSpacePrefix(GetServicePack(b.ServicePack)) + WithSpacePrefix(GetArchitecture(b.ProcessorArchitecture));

        /// <summary>
        /// Adds the leading space only to non-empty text, so a missing part leaves no double
        /// spaces.
        /// </summary>
        private static string WithSpacePrefix(string? a) => a.IsNullOrEmpty() ? "" : " " + a;

        /// <summary>
        /// Appends only the display architecture of ProcessorArchitecture, with no service pack.
        /// </summary>
        private static string WithLocalProcessorArchitecture(string a, SystemInformation b) => a + WithSpacePrefix(GetArchitecture(b.ProcessorArchitecture));

        /// <summary>
        /// Display spellings differ from the literal: X64 shows as "AMD64", and Unknown gives an
        /// empty string so it is left out. Enum values outside these six throw.
        /// </summary>
        private static string GetArchitecture(ProcessorArchitecture processorArchitecture)
        {
            switch (processorArchitecture)
            {
                case ProcessorArchitecture.X86: return "x86";
                case ProcessorArchitecture.IA64: return "IA64";
                case ProcessorArchitecture.X64: return "AMD64";
                case ProcessorArchitecture.ARM: return "ARM";
                case ProcessorArchitecture.ARM64: return "ARM64";
                case ProcessorArchitecture.Unknown: return "";
            }
            throw new ArgumentOutOfRangeException(nameof(processorArchitecture));
        }

        /// <summary>
        /// Only Major is shown, so 0.5 displays nothing, although GetLiteral still writes it as
        /// "SP0.5".
        /// </summary>
        private static string GetServicePack(Version a)
        {
            if (a.Major == 0) return "";
            string sp = "SP";
            int major = a.Major;
            return sp + major.ToString();
        }

        /// <summary>
        /// Windows is looked up by its server flag, macOS only with the Default distribution, and
        /// Linux by distribution. The Default kernel, macOS with any other distribution, and Linux
        /// Deb, Rpm or Default all get null dates with None.
        /// </summary>
        public SystemSupportInformation SupportInformation
        {
            get
            {
                SystemSupportInformation information;
                var kernel = Kernel;
                var distribution = Distribution;
                switch (kernel)
                {
                    default:
                        information = new SystemSupportInformation(null, null, SystemSupportOptions.None);
                        break;
                    case OSKernelType.Win32:
                        information = GetWindowsVersionInformation(IsServer, SystemVersion);
                        break;
                    case OSKernelType.MacOS when distribution == OSDistributionType.Default:
                        information = GetMacOSVersionInformation(SystemVersion);
                        break;
                    case OSKernelType.Linux:
                        switch (distribution)
                        {
                            case OSDistributionType.Debian:
                                information = GetDebianVersionInformation(SystemVersion);
                                break;
                            case OSDistributionType.Ubuntu:
                                information = GetUbuntuVersionInformation(SystemVersion);
                                break;
                            case OSDistributionType.Dsm:
                                information = GetDsmVersionInformation(SystemVersion);
                                break;
                            case OSDistributionType.Qts:
                                information = GetQtsVersionInformation(SystemVersion);
                                break;
                            default:
                                information = new SystemSupportInformation(null, null, SystemSupportOptions.None);
                                break;
                        }
                        break;
                }

                return information;
            }
        }


        /// <summary>
        /// The server flag selects the server table or the client table.
        /// </summary>
        private static SystemSupportInformation GetWindowsVersionInformation(bool a, Version systemVersion) => a ? GetWindowsServerVersionInformation(systemVersion) : GetWindowsClientVersionInformation(systemVersion);

        /// <summary>
        /// Rows are tested top-down on major and minor, and for 10.0 on build upper bounds; for
        /// example, 10.0.22631 fails "&lt; 22631" and matches the "&lt; 26100" row. These bounds
        /// are separate from the naming bounds in GetWindowsName and the decode helpers, so a new
        /// release needs an entry in each.
        /// </summary>
        private static SystemSupportInformation GetWindowsClientVersionInformation(Version b)
        {
            switch (b)
            {
                case { Major: 5 }: return new(new DateTime(2014, 4, 8), null);
                case { Major: 6, Minor: 0 }: return new(new DateTime(2017, 4, 11), null);
                case { Major: 6, Minor: 1 }: return new(new DateTime(2020, 1, 14), null, SystemSupportOptions.DotNet6);
                case { Major: 6, Minor: 2 }: return new(new DateTime(2016, 1, 12), null);
                case { Major: 6, Minor: 3 }: return new(new DateTime(2023, 1, 10), null, SystemSupportOptions.DotNet6);
                case { Major: 10, Minor: 0, Build: < 22000 }: return new(new DateTime(2025, 10, 14), new DateTime(2029, 1, 9), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 22621 }: return new(new DateTime(2024, 10, 8), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 22631 }: return new(new DateTime(2025, 10, 14), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 26100 }: return new(new DateTime(2026, 11, 10), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 26200 }: return new(new DateTime(2027, 10, 12), new DateTime(2034, 10, 10), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 26300 }: return new(new DateTime(2028, 10, 10), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0 }: return new(new DateTime(2029, 10, 9), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                // Unlisted client versions use the two-argument constructor, so no option flags
                // are passed.
                default: return new(null, null);
            }
        }


        /// <summary>
        /// Builds are split the same way GetWindowsServerName splits them, so each server name
        /// pairs with one row here.
        /// </summary>
        private static SystemSupportInformation GetWindowsServerVersionInformation(Version b)
        {
            switch (b)
            {
                case { Major: 5 }: return new(new DateTime(2007, 3, 13), new DateTime(2015, 7, 14));
                case { Major: 6, Minor: 0 }: return new(null, new DateTime(2019, 3, 19));
                case { Major: 6, Minor: 1 }: return new(new DateTime(2011, 2, 9), null, SystemSupportOptions.UnofficialDotNet6);
                case { Major: 6, Minor: 2 }: return new(new DateTime(2012, 10, 30), new DateTime(2018, 10, 9), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 6, Minor: 3 }: return new(new DateTime(2018, 10, 9), new DateTime(2023, 10, 10), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: <= 17134 }: return new(new DateTime(2022, 1, 11), new DateTime(2027, 1, 11), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 20348 }: return new(new DateTime(2024, 1, 9), new DateTime(2029, 1, 9), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0, Build: < 26100 }: return new(new DateTime(2026, 10, 13), new DateTime(2031, 10, 14), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 10, Minor: 0 }: return new(new DateTime(2029, 10, 9), new DateTime(2034, 10, 10), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                default: return new(null, null);
            }
        }

        /// <summary>
        /// Majors 13 and above share one row. Majors below 10 fall to the default, which has null
        /// dates but still passes DotNet6.
        /// </summary>
        private static SystemSupportInformation GetDebianVersionInformation(Version systemVersion)
        {
            switch (systemVersion)
            {
                case {Major: 10}: return new(new DateTime(2022, 9, 10), new DateTime(2029, 6, 30), SystemSupportOptions.DotNet6);
                case {Major: 11}: return new(new DateTime(2024, 8, 15), new DateTime(2031, 6, 30), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case {Major: 12}: return new(new DateTime(2026, 6, 10), new DateTime(2033, 6, 30), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case {Major: >= 13}: return new (new DateTime(2028, 8, 9), new DateTime(2035, 06, 30), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                default: return new(null, null, SystemSupportOptions.DotNet6);
            }
        }

        /// <summary>
        /// Only exact major and minor pairs match. Any other Ubuntu version, including
        /// point-release minors, falls to null dates with DotNet6.
        /// </summary>
        private static SystemSupportInformation GetUbuntuVersionInformation(Version systemVersion)
        {
            var major = systemVersion.Major;
            var minor = systemVersion.Minor;
            switch (major, minor)
            {
                case (16, 4): return new(new DateTime(2021, 4, 30), new DateTime(2026, 4, 23), SystemSupportOptions.DotNet6);
                case (16, 10): return new(new DateTime(2017, 7, 20), null, SystemSupportOptions.DotNet6);
                case (17, 4): return new(new DateTime(2018, 1, 13), null, SystemSupportOptions.DotNet6);
                case (17, 10): return new(new DateTime(2018, 7, 19), null, SystemSupportOptions.DotNet6);
                case (18, 4): return new(new DateTime(2023, 5, 31), new DateTime(2028, 4, 26), SystemSupportOptions.DotNet6);
                case (18, 10): return new(new DateTime(2019, 7, 18), null, SystemSupportOptions.DotNet6);
                case (19, 4): return new(new DateTime(2020, 1, 23), null, SystemSupportOptions.DotNet6);
                case (19, 10): return new(new DateTime(2020, 7, 17), null, SystemSupportOptions.DotNet6);
                case (20, 4): return new(new DateTime(2025, 5, 29), new DateTime(2030, 4, 23), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case (20, 10): return new(new DateTime(2021, 7, 22), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case (21, 4): return new(new DateTime(2022, 1, 20), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case (21, 10): return new(new DateTime(2022, 7, 14), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case (22, 4): return new(new DateTime(2027, 6, 1), new DateTime(2032, 4, 21), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (22, 10): return new(new DateTime(2023, 7, 20), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (23, 4): return new(new DateTime(2024, 1, 25), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (23, 10): return new(new DateTime(2024, 7, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (24, 4): return new(new DateTime(2029, 5, 31), new DateTime(2034, 4, 25), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (24, 10): return new(new DateTime(2025, 7, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (25, 4): return new(new DateTime(2026, 1, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (25, 10): return new(new DateTime(2026, 7, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (26, 4): return new(new DateTime(2031, 5, 29), new DateTime(2036, 4, 23), SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case (26, 10): return new(new DateTime(2027, 7, 15), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                default: return new(null, null, SystemSupportOptions.DotNet6);
            }
        }

        /// <summary>
        /// Major 6 and below get a date with only UnofficialDotNet6. Major 7 and above get null
        /// dates with the unofficial flags for 6, 8 and 10.
        /// </summary>
        private static SystemSupportInformation GetDsmVersionInformation(Version systemVersion)
        {
            if (systemVersion is { Major: <= 6 })
                return new(new DateTime(2024, 10, 01), null, SystemSupportOptions.UnofficialDotNet6);
            return new SystemSupportInformation(null, null, SystemSupportOptions.UnofficialDotNet6 | SystemSupportOptions.UnofficialDotNet8 | SystemSupportOptions.UnofficialDotNet10);
        }

        /// <summary>
        /// Every QTS version gets the same entry, whatever the version.
        /// </summary>
        private static SystemSupportInformation GetQtsVersionInformation(Version systemVersion) => new(null, null, SystemSupportOptions.UnofficialDotNet6 | SystemSupportOptions.UnofficialDotNet8 | SystemSupportOptions.DotNet10);

        /// <summary>
        /// A null version falls to the default row. 10.x versions other than 10.15 also fall to the
        /// default, which passes only DotNet6; from 11 on, rows match by major alone.
        /// </summary>
        private static SystemSupportInformation GetMacOSVersionInformation(Version? systemVersion)
        {
            switch (systemVersion)
            {
                case { Major: 10, Minor: 15 }: return new(new(2022, 9, 1), null, SystemSupportOptions.DotNet6);
                case { Major: 11 }: return new(new(2023, 9, 1), null, SystemSupportOptions.DotNet6);
                case { Major: 12 }: return new(new(2024, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case { Major: 13 }: return new(new(2025, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case { Major: 14 }: return new(new(2026, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8);
                case { Major: 15 }: return new(new(2027, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 26 }: return new(new(2028, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                case { Major: 27 }: return new(new(2029, 9, 1), null, SystemSupportOptions.DotNet6 | SystemSupportOptions.DotNet8 | SystemSupportOptions.DotNet10);
                default: return new(null, null, SystemSupportOptions.DotNet6);
            }
        }
    }
}
