/*
 * Wraps the list of week schedules together with a flag marking them read-only; the flag is left
 * out of output when false.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    [DataContract]
    public class Schedules
    {
        /// <summary>
        /// Week schedules
        /// </summary>
        [DataMember(Name = "WeekSchedules")]
        [Description("Week schedules")]
        public Schedule[] WeekSchedules { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IsWeekSchedulesReadonly { get; set; }
    }
}
