/*
 * Converts the runtime's reported CPU architecture into the program's own ProcessorArchitecture
 * values through one extension method.
 */
using System.Runtime.InteropServices;
using GalrozaOne.Information;

namespace GalrozaOne.Utility;

public static class ArchitectureExtensions
{
    public static ProcessorArchitecture ToArchitecture(this Architecture architecture)
    {
        // Every other Architecture value maps to Unknown instead of throwing.
        return architecture switch
        {
            Architecture.X86 => ProcessorArchitecture.X86,
            Architecture.X64 => ProcessorArchitecture.X64,
            Architecture.Arm => ProcessorArchitecture.ARM,
            Architecture.Arm64 => ProcessorArchitecture.ARM64,
            _ => ProcessorArchitecture.Unknown
        };
    }
}
