using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// Week schedules
    /// </summary>
    [DataContract(Name = "Schedules")]
    public class Schedules
    {
        private Schedule[] _weekSchedules;
        /// <summary>
        /// Because the member below sets EmitDefaultValue to false, a false value is left out of
        /// the serialized data, and a reader that finds the member absent gets false.
        /// </summary>
        private bool _areWeekSchedulesReadonly;

        [Description("Week schedules")]
        [DataMember(Name = "WeekSchedules")]
        public Schedule[] WeekSchedules
        {
            get => _weekSchedules;
            // The array is stored by reference, so later changes to the caller's array show
            // through here.
            set => _weekSchedules = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether week schedules are readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsWeekSchedulesReadonly", EmitDefaultValue = false)]
        public bool IsWeekSchedulesReadonly
        {
            get => _areWeekSchedulesReadonly;
            set => _areWeekSchedulesReadonly = value;
        }
    }
}
