using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// File or directory information
/// </summary>
[DataContract(Name = "FileInformation")]
[DebuggerDisplay("{Name}, dir={IsDirectory}")]
public record FileInformation : ICloneable, ILiteralParameter, ILiteralParameterFactory
{
    /// <summary>
    /// File name
    /// </summary>
    [Description("File name")]
    [DataMember(Name = "Name")]
    public string Name { get; init; }

    /// <summary>
    /// Internal file name
    /// </summary>
    [Description("Internal file name")]
    [DataMember(Name = "InternalName", EmitDefaultValue = false)]
    public string InternalName { get; init; }

    /// <summary>
    /// true if file is directory
    /// </summary>
    [Description("true if file is directory")]
    [DataMember(Name = "IsDirectory", EmitDefaultValue = false)]
    public bool IsDirectory { get; init; }

    /// <summary>
    /// File length, in bytes
    /// </summary>
    [Description("File length, in bytes")]
    [DataMember(Name = "Length")]
    public long Length { get; init; }

    /// <summary>
    /// Creation time
    /// </summary>
    [Description("Creation time")]
    [DataMember(Name = "CreationTime", EmitDefaultValue = false)]
    public DateTime? CreationTime { get; init; }

    /// <summary>
    /// change time
    /// </summary>
    [Description("change time")]
    [DataMember(Name = "LastWriteTime", EmitDefaultValue = false)]
    public DateTime? LastWriteTime { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FileInformation"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="creationTimeUtc">The creation time UTC.</param>
    /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
    /// <param name="length">The length.</param>
    public FileInformation(string name, bool isDirectory, DateTime? creationTimeUtc, DateTime? lastWriteTimeUtc, long length)
    {
        Name = name;
        IsDirectory = isDirectory;
        Length = length;
        CreationTime = creationTimeUtc;
        LastWriteTime = lastWriteTimeUtc;
    }

    object ICloneable.Clone()
    {
        // A record's with-expression copies every init property, including InternalName, which the
        // constructor does not take.
        return this with { };
    }

    /// <summary>
    /// Makes this instance a literal parameter.
    /// </summary>
    /// <returns></returns>
    public virtual string ToLiteralParameter()
        => $"{Enquote(Name ?? "")} {Enquote(InternalName ?? "")} {(IsDirectory ? 'd' : 'f')} {Length} {ToIso(CreationTime)} {ToIso(LastWriteTime)}";

    /// <summary>
    /// Quotes only values containing a space, so a name with spaces stays one token when split back
    /// by SplitQuotes.
    /// </summary>
    private static string Enquote(string s) => s.EnquoteIfNecessary(" ", "\"", true);
    /// <summary>
    /// Null times are written as "-" so the literal always has six space-separated fields;
    /// FromIsoOrNull maps "-" back to null.
    /// </summary>
    private static string ToIso(DateTime? d) => d.HasValue ? d.Value.ToIsoString(9) : "-";
    private static DateTime? FromIsoOrNull(string o) => o == "-" ? null : DateTimeUtility.TryParseIso(o);

    static ILiteralParameter? ILiteralParameterFactory.FromLiteral(string literal)
    {
        return FromLiteral(literal);
    }

    /// <summary>
    /// Froms the literal.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns></returns>
    public static FileInformation? FromLiteral(string literal)
    {
        // Example: "\"my file\" \"\" f 42 - -" gives six parts: the quoted name, an empty internal
        // name, f, 42, and two dashes.
        var parts = literal.SplitQuotes(" ").ToImmutableArray();

        // Any other field count, such as a name with spaces written without quotes, yields null
        // rather than a partial object.
        if (parts.Length != 6)
            return null;

        return FromLiteral(parts);
    }

    /// <summary>
    /// Froms the literal, and dedoublequote.
    /// </summary>
    /// <param name="parts">The parts.</param>
    /// <returns></returns>
    protected static FileInformation? FromLiteral(IReadOnlyList<string> parts)
    {
        var name = parts[0].TrimDedoubleQuotes();
        // An empty internal name is written as "" by ToLiteralParameter and read back as null
        // here, so null and empty round-trip the same.
        var internalName = parts[1].TrimDedoubleQuotes().EmptyAsNull();
        // Only "d" marks a directory; any other flag, not just "f", is read as a file.
        var isDirectory = parts[2] == "d";
        // Length is the only field whose bad value rejects the whole literal; unparseable times do
        // not.
        if (!long.TryParse(parts[3], out var length))
            return null;
        var creationTimeUtc = FromIsoOrNull(parts[4]);
        var lastWriteTimeUtc = FromIsoOrNull(parts[5]);
        return new FileInformation(name, isDirectory, creationTimeUtc, lastWriteTimeUtc, length) { InternalName = internalName };
    }
}
