/*
 * Selection set extended with a serialized IsUsed flag, omitted when false.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    [DataContract]
    public class UsedSelectionSet : SelectionSet
    {
        [DataMember(EmitDefaultValue = false)]
        public bool IsUsed { get; set; }
    }
}
