/*
 * Serializable retention step: an hour threshold plus an optional keep interval, which is left out
 * of output when null.
 */
using System.Runtime.Serialization;

#pragma warning disable 1591
namespace GalrozaOne.Core.Data
{
    [DataContract]
    public class RetentionStep
    {
        [DataMember]
        public int AfterHours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? KeepEveryHours { get; set; }
    }
}
