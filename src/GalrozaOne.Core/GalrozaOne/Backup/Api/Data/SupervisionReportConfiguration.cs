using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Supervision report configuration
/// </summary>
[DataContract]
public class SupervisionReportConfiguration
{
    /// <summary>
    /// Holds only a value assigned through the TimeZoneInfo setter; it stays null when the zone is
    /// derived from TimeZoneName.
    /// </summary>
    private IanaTimeZoneInfo? _timeZoneInfo;

    /// <summary>
    /// Gets or sets a value indicating whether supervision report should be sent.
    /// </summary>
    /// <value>
    ///   <c>true</c> if report is to be sent; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "Send")]
    public bool Send { get; set; }

    /// <summary>
    /// Indicates whether Send parameter is editable.
    /// </summary>
    [DataMember(Name = "IsSendReadonly", EmitDefaultValue = false)]
    public bool IsSendReadonly { get; set; }

    /// <summary>
    /// Gets or sets the email to which report should be sent.
    /// </summary>
    /// <value>
    /// The email to which report should be sent.
    /// </value>
    [DataMember(Name = "EmailTo")]
    public string[]? EmailTo { get; set; }

    /// <summary>
    /// Indicates whether EmailTo parameter is editable.
    /// </summary>
    [DataMember(Name = "IsEmailToReadonly", EmitDefaultValue = false)]
    public bool IsEmailToReadonly { get; set; }

    /// <summary>
    /// Gets or sets the days of week.
    /// </summary>
    /// <value>
    /// The days of week.
    /// </value>
    [DataMember(Name = "DaysOfWeek")]
    public DayOfWeek[]? DaysOfWeek { get; set; }

    /// <summary>
    /// Indicates whether DaysOfWeek parameter is editable.
    /// </summary>
    [DataMember(Name = "IsDaysOfWeekReadonly", EmitDefaultValue = false)]
    public bool IsDaysOfWeekReadonly { get; set; }

    /// <summary>
    /// Gets or sets the hour of day.
    /// </summary>
    /// <value>
    /// The hour of day.
    /// </value>
    [DataMember(Name = "HourOfDay")]
    public TimeSpan HourOfDay { get; set; }

    /// <summary>
    /// Indicates whether HourOfDay parameter is editable.
    /// </summary>
    [DataMember(Name = "IsHourOfDayReadonly", EmitDefaultValue = false)]
    public bool IsHourOfDayReadonly { get; set; }

    /// <summary>
    /// Gets or sets IANA time zone Id.
    /// </summary>
    [DataMember(Name = "TimeZoneName", EmitDefaultValue = false)]
    public string? TimeZoneName { get; set; }

    /// <summary>
    /// Gets IANA time zone info.
    /// </summary>
    [DataMember(Name = "TimeZoneInfo", EmitDefaultValue = false)]
    public IanaTimeZoneInfo? TimeZoneInfo
    {
        // An explicitly set value always wins; otherwise the zone is looked up from TimeZoneName
        // on every read and not cached, so changing TimeZoneName later changes the result. A null
        // TimeZoneName gives null without calling Find.
        get { return _timeZoneInfo ?? (TimeZoneName == null ? null : IanaTimeZoneInfo.Find(TimeZoneName)); }
        // Assigning null clears the override, so later reads fall back to looking up TimeZoneName
        // again.
        set { _timeZoneInfo = value; }
    }

    /// <summary>
    /// Indicates whether TimeZone parameter is editable.
    /// </summary>
    [DataMember(Name = "IsTimeZoneNameReadonly", EmitDefaultValue = false)]
    public bool IsTimeZoneNameReadonly { get; set; }

    /// <summary>
    /// Gets or sets the name of the brand.
    /// </summary>
    /// <value>
    /// The name of the brand.
    /// </value>
    [DataMember(Name = "BrandName", EmitDefaultValue = false)]
    public string? BrandName { get; set; }

    /// <summary>
    /// Indicates whether BrandName parameter is editable.
    /// </summary>
    [DataMember(Name = "IsBrandNameReadonly", EmitDefaultValue = false)]
    public bool IsBrandNameReadonly { get; set; }
}
