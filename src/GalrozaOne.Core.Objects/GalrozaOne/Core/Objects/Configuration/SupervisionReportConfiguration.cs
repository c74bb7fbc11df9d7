using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Configuration
{
    /// <summary>
    /// Supervision report configuration
    /// </summary>
    [DataContract(Name = "SupervisionReportConfiguration")]
    public record SupervisionReportConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether supervision report should be sent.
        /// </summary>
        [DataMember(Name = "Send")]
        public bool Send { get; init; }

        /// <summary>
        /// Gets or sets the email recipients.
        /// </summary>
        [DataMember(Name = "EmailTo")]
        public string[] EmailTo { get; init; }

        /// <summary>
        /// Gets or sets the days of week to send.
        /// </summary>
        [DataMember(Name = "DaysOfWeek")]
        public DayOfWeek[] DaysOfWeek { get; init; }

        /// <summary>
        /// Gets or sets the hour of day to send.
        /// </summary>
        [DataMember(Name = "HourOfDay")]
        public TimeSpan HourOfDay { get; init; }

        /// <summary>
        /// Gets or sets the name of the time zone where daily happens
        /// </summary>
        [DataMember(Name = "TimeZoneName", EmitDefaultValue = false)]
        public string? TimeZoneName { get; init; }

        /// <summary>
        /// Stays null unless assigned; the getter computes its fallback on each read and does not
        /// store it here.
        /// </summary>
        [IgnoreDataMember]
        private IanaTimeZoneInfo? timeZoneInfo;
        /// <summary>
        /// Gets or sets the time zone where daily happens.
        /// </summary>
        [DataMember(Name = "TimeZoneInfo", EmitDefaultValue = false)]
        public IanaTimeZoneInfo TimeZoneInfo
        {
            // Resolution order is an assigned zone, then a lookup by TimeZoneName, then the local
            // zone, so an unknown name falls back to the local zone.
            get => timeZoneInfo ?? (TimeZoneName is null ? null : IanaTimeZoneInfo.Find(TimeZoneName)) ?? IanaTimeZoneInfo.Local;
            // Assigning null brings back the name lookup and local fallback on the next read.
            set => timeZoneInfo = value;
        }

        [IgnoreDataMember]
        private string? culture;
        /// <summary>
        /// Gets or sets the name of the culture in which e-mail will be formatted.
        /// </summary>
        [DataMember(Name = "CultureName")]
        public string CultureName { get => culture; set => culture = value; }

        /// <summary>
        /// Gets or sets the name of the brand
        /// </summary>
        [DataMember(Name = "BrandName", EmitDefaultValue = false)]
        public string? BrandName { get; init; }
    }
}
