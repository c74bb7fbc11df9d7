#nullable enable
using System.ComponentModel;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Api.Data;

using System;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;

/// <summary>
/// File.
/// </summary>
[DataContract(Name = nameof(File))]
public record File
{
    /// <summary>
    /// The folder.
    /// </summary>
    [DataMember(Name = "EntryPath", EmitDefaultValue = false)]
    public EntryPath Path { get; set; }

    /// <summary>
    /// Gets or sets the name of the entry.
    /// </summary>
    /// <value>
    /// The name of the entry.
    /// </value>
    [DataMember(Name = "Name", EmitDefaultValue = false)]
    public string? EntryName { get; set; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string? Name => EntryName ?? Path?.Name;

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>
    /// The display name.
    /// </value>
    [DataMember(Name = nameof(DisplayName), EmitDefaultValue = false)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the display path.
    /// </summary>
    /// <value>
    /// The display path.
    /// </value>
    [DataMember(Name = nameof(DisplayPath), EmitDefaultValue = false)]
    public string? DisplayPath { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    [DataMember(Name = nameof(Type), EmitDefaultValue = false)]
    public FileType Type { get; set; }

    /// <summary>
    /// Gets or sets options.
    /// </summary>
    /// <value>
    /// The options.
    /// </value>
    [DataMember(Name = nameof(Options), EmitDefaultValue = false)]
    public FileOptions? Options { get; set; }

    /// <summary>
    /// Gets or sets the versions.
    /// </summary>
    /// <value>
    /// The versions.
    /// </value>
    [DataMember(Name = nameof(Versions), EmitDefaultValue = false)]
    public FileVersion[]? Versions { get; set; }

    /// <summary>
    /// Gets or sets the icon.
    /// </summary>
    [Description("The icon, in PNG format, base64 encoded. Null means icon is not provided, empty means use FileType and a standard icon format")]
    [DataMember(Name = nameof(Icon), EmitDefaultValue = false)]
    public string? Icon { get; set; }

    /// <summary>
    /// Gets or sets the icon data
    /// </summary>
    [Description("The icon, in any format. Null means icon is not provided, empty means use FileType and a standard icon format")]
    [DataMember(Name = nameof(IconData), EmitDefaultValue = false)]
    public byte[]? IconData { get; set; }

    /// <summary>
    /// Gets or sets the icon mime type
    /// </summary>
    [Description("When IconData is provided its mime type is defined here")]
    [DataMember(Name = nameof(IconType), EmitDefaultValue = false)]
    public string? IconType { get; set; }

    /// <summary>
    /// Gets or sets whether this file is on error.
    /// </summary>
    [Description("When file is on error")]
    [DataMember(Name = nameof(IsOnError), EmitDefaultValue = false)]
    public bool IsOnError { get; set; }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    [Description("Error message when file is on error")]
    [DataMember(Name = nameof(ErrorMessage), EmitDefaultValue = false)]
    [CanBeNull] 
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets whether this entry is left out of listings that do not show hidden entries.
    /// </summary>
    [Description("When the entry is hidden from listings")]
    [DataMember(Name = nameof(BackupIgnore), EmitDefaultValue = false)]
    public bool BackupIgnore { get; set; }
}
