using GalrozaOne.IO.FS9;
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// A file
    /// </summary>
    [DataContract]
    public class File
    {
        /// <summary>
        /// The path data member
        /// </summary>
        private EntryPath _path;
        /// <summary>
        /// The name data member
        /// </summary>
        private string _name;
        /// <summary>
        /// The display name data member
        /// </summary>
        private string _displayName;
        /// <summary>
        /// The display path data member
        /// </summary>
        private string _displayPath;
        /// <summary>
        /// The type data member
        /// </summary>
        private FileType _type;
        /// <summary>
        /// The options data member
        /// </summary>
        private FileOptions _options;
        /// <summary>
        /// The versions data member
        /// </summary>
        private FileVersion[] _versions;
        /// <summary>
        /// The icon data member
        /// </summary>
        private string _icon;
        
        /// <summary>
        /// The icon data
        /// </summary>
        private byte[] _iconData;
        
        /// <summary>
        /// The icon type
        /// </summary>
        private string _iconType;

        /// <summary>
        /// Gets/sets the path
        /// </summary>
        [DataMember(Name = "EntryPath",EmitDefaultValue = false)]
        public EntryPath Path { get => _path; set => _path = value; }

        /// <summary>
        /// Gets/sets the short name
        /// </summary>
        [DataMember(Name = "Name", EmitDefaultValue = false)]
        public string EntryName { get => _name; set => _name = value; }

        /// <summary>
        ///  Gets the short name, whether entry name has been given, or has to be extracted from path
        /// </summary>
        public string Name => EntryName ?? Path?.Name;

        /// <summary>
        /// The display name for the file - typically a label formatted for including database name and (if any) version
        /// </summary>
        [DataMember(Name = "DisplayName", EmitDefaultValue = false)]
        public string DisplayName { get => _displayName; set => _displayName = value; }

        /// <summary>
        /// The display path for the file - the full path, expanded for display purpose
        /// </summary>
        [DataMember(Name = "DisplayPath", EmitDefaultValue = false)]
        public string DisplayPath { get => _displayPath; set => _displayPath = value; }

        /// <summary>
        /// Gets/sets the type
        /// </summary>
        [DataMember(Name = "Type", EmitDefaultValue = false)]
        public FileType Type { get => _type; set => _type = value; }

        /// <summary>
        /// Gets/sets the options
        /// </summary>
        [DataMember(Name = "Options", EmitDefaultValue = false)]
        public FileOptions Options { get => _options; set => _options = value; }

        /// <summary>
        /// Gets/sets tje versions
        /// </summary>
        [DataMember(Name = "Versions", EmitDefaultValue = false)]
        public FileVersion[] Versions { get => _versions; set => _versions = value; }

        /// <summary>
        /// The icon, in PNG format, base64 encoded. Null means icon is not provided, empty means use FileType and a standard icon format
        /// </summary>
        [System.ComponentModel.Description("The icon, in PNG format, base64 encoded. Null means icon is not provided, empty means use FileType and a standard icon format")]
        [DataMember(Name = "Icon", EmitDefaultValue = false)]
        public string Icon { get => _icon; set => _icon = value; }
        
        /// <summary>
        /// The icon, uncoded, in its original format
        /// </summary>
        [System.ComponentModel.Description("The icon, in any format. Null means icon is not provided, empty means use FileType and a standard icon format")]
        [DataMember(Name = "IconData", EmitDefaultValue = false)]
        public byte[] IconData { get => _iconData; set => _iconData = value; }

        /// <summary>
        /// The icon type
        /// </summary>
        [System.ComponentModel.Description("When IconData is provided its mime type is defined here")]
        [DataMember(Name = "IconType", EmitDefaultValue = false)]
        public string IconType { get => _iconType; set => _iconType = value; }
    }
}
