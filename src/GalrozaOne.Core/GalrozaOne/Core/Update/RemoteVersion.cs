using GalrozaOne.Information;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Update
{
    /// <summary>
    /// New version information, published by the server
    /// </summary>
    [DataContract(Name = "RemoteVersion")]
    public class RemoteVersion
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [DataMember(Name = "Version")]
        public System.Version Version { get; set; }
        /// <summary>
        /// Gets or sets the 32 bits hash.
        /// </summary>
        /// <value>The 32 bits hash.</value>
        [DataMember(Name = "Hash(x86)", EmitDefaultValue = false)]
        public byte[] HashX86 { get; set; }
        /// <summary>
        /// Gets or sets the 64 bits hash.
        /// </summary>
        /// <value>The 64 bits hash.</value>
        [DataMember(Name = "Hash(x64)", EmitDefaultValue = false)]
        public byte[] HashX64 { get; set; }
        /// <summary>
        /// Type of hashes above
        /// </summary>
        /// <value>The type of the hash.</value>
        [DataMember(Name = "HashType", EmitDefaultValue = false)]
        public string HashType { get; set; }
        /// <summary>
        /// Gets or sets the filename (32 bits).
        /// </summary>
        /// <value>The filename (32 bits).</value>
        [DataMember(Name = "FileName(x86)", EmitDefaultValue = false)]
        public string FileNameX86 { get; set; }
        /// <summary>
        /// Gets or sets the filename (64 bits).
        /// </summary>
        /// <value>The filename (64 bits).</value>
        [DataMember(Name = "FileName(x64)", EmitDefaultValue = false)]
        public string FileNameX64 { get; set; }
        /// <summary>
        /// Channel
        /// </summary>
        [DataMember(Name = "Channel")]
        public ChannelBuild Channel { get; set; }

        /// <summary>
        /// Gets the hash for the specified processor architecture.
        /// </summary>
        /// <param name="processorArchitecture">The processor architecture.</param>
        /// <returns></returns>
        public byte[] GetHash(ProcessorArchitecture processorArchitecture)
        {
            // Only x86 and x64 carry a hash; any other architecture throws NotSupportedException
            // rather than returning null. A null result therefore means the server omitted that
            // hash, since EmitDefaultValue is false.
            return processorArchitecture switch
            {
                ProcessorArchitecture.X86 => HashX86,
                ProcessorArchitecture.X64 => HashX64,
                _ => throw new System.NotSupportedException(),
            };
        }

        /// <summary>
        /// Gets the file name for the specified processor architecture.
        /// </summary>
        /// <param name="processorArchitecture">The processor architecture.</param>
        /// <returns></returns>
        public string GetFileName(ProcessorArchitecture processorArchitecture)
        {
            // Mirrors GetHash: only x86 and x64 are mapped, other architectures throw. A null file
            // name means the server published no package for that architecture.
            return processorArchitecture switch
            {
                ProcessorArchitecture.X86 => FileNameX86,
                ProcessorArchitecture.X64 => FileNameX64,
                _ => throw new System.NotSupportedException(),
            };
        }
    }
}
