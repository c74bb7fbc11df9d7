using System.Runtime.Serialization;
namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Folder and file creation conflict behavior
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ConflictBehavior
    {
        /// <summary>
        /// Suffix with an incremental number
        /// </summary>
        [EnumMember(Value = "rename")]
        Rename,
        /// <summary>
        /// Fail
        /// </summary>
        [EnumMember(Value = "fail")]
        Fail,
        /// <summary>
        /// Replace
        /// </summary>
        [EnumMember(Value = "replace")]
        Replace
    }
}
