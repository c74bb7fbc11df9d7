/*
 * Holds report-sending settings as a data contract: whether to send, recipients, weekdays, hour of
 * day, time zone and brand, each paired with a read-only flag. The read-only flags and optional
 * strings use EmitDefaultValue = false, so false or null values are left out when serialized. The
 * time zone can come from an explicitly set IanaTimeZoneInfo or, failing that, from TimeZoneName.
 */
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Configuration of report supervision
    /// </summary>
    [DataContract]
    public class SupervisionReportConfiguration
    {
        /// <summary>
        /// Assigned only through the TimeZoneInfo setter; while null, the getter falls back to a
        /// lookup by TimeZoneName.
        /// </summary>
        private IanaTimeZoneInfo _timeZoneInfo;

        [DataMember(Name = "Send")]
        public bool Send { get; set; }
        [DataMember(Name = "IsSendReadonly", EmitDefaultValue = false)]
        public bool IsSendReadonly { get; set; }
        [DataMember(Name = "EmailTo")]
        public string[] EmailTo { get; set; }
        [DataMember(Name = "IsEmailToReadonly", EmitDefaultValue = false)]
        public bool IsEmailToReadonly { get; set; }
        [DataMember(Name = "DaysOfWeek")]
        public DayOfWeek[] DaysOfWeek { get; set; }
        [DataMember(Name = "IsDaysOfWeekReadonly", EmitDefaultValue = false)]
        public bool IsDaysOfWeekReadonly { get; set; }
        [DataMember(Name = "HourOfDay")]
        public TimeSpan HourOfDay { get; set; }
        [DataMember(Name = "IsHourOfDayReadonly", EmitDefaultValue = false)]
        public bool IsHourOfDayReadonly { get; set; }
        [DataMember(Name = "TimeZoneName", EmitDefaultValue = false)]
        public string TimeZoneName { get; set; }
        [DataMember(Name = "TimeZoneInfo", EmitDefaultValue = false)]
        public IanaTimeZoneInfo TimeZoneInfo
        {
            get
            {
                // An explicitly set value wins over the name, and with neither set the result is
                // null; while only the name is set, IanaTimeZoneInfo.Find runs on every read.
                if (_timeZoneInfo != null)
                    return _timeZoneInfo;
                return TimeZoneName != null ? IanaTimeZoneInfo.Find(TimeZoneName) : null;
            }
            set { _timeZoneInfo = value; }
        }
        [DataMember(Name = "IsTimeZoneNameReadonly", EmitDefaultValue = false)]
        public bool IsTimeZoneNameReadonly { get; set; }
        [DataMember(Name = "BrandName", EmitDefaultValue = false)]
        public string BrandName { get; set; }
        [DataMember(Name = "IsBrandNameReadonly", EmitDefaultValue = false)]
        public bool IsBrandNameReadonly { get; set; }
    }
}
