using GalrozaOne.Core.Objects.Configuration;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

///<summary>
///Permissioned supervision report configuration.
///</summary>
[DataContract(Name = "PermissionedSupervisionReportConfiguration")]
public record PermissionedSupervisionReportConfiguration : GalrozaOne.Core.Objects.Configuration.SupervisionReportConfiguration
{
    #region Field(s)
    /// <summary>
    /// Is Send permissioned.
    /// </summary>
    private readonly bool _isSendReadonly;

    /// <summary>
    /// Is EmailTo permissioned.
    /// </summary>
    private readonly bool _isEmailToReadonly;

    /// <summary>
    /// Is DaysOfWeek permissioned.
    /// </summary>
    private readonly bool _isDaysOfWeekReadonly;

    /// <summary>
    /// Is HourOfDay permissioned.
    /// </summary>
    private readonly bool _isHourOfDayReadonly;

    /// <summary>
    /// Is TimeZoneName permissioned.
    /// </summary>
    private readonly bool _isTimeZoneNameReadonly;

    /// <summary>
    /// Is BrandName permissioned.
    /// </summary>
    private readonly bool _isBrandNameReadonly;
    #endregion

    #region Protected
    /// <summary>
    /// Initializes a new instance of the <see cref="PermissionedSupervisionReportConfiguration"/> class.
    /// </summary>
    /// <param name="original">The Configuration being copied.</param>
    protected PermissionedSupervisionReportConfiguration(PermissionedSupervisionReportConfiguration original) : base(original)
    {
        // This constructor backs with-expressions and cloning. A field left out here would reset
        // to false in every copy.
        _isSendReadonly = original._isSendReadonly;
        _isEmailToReadonly = original._isEmailToReadonly;
        _isDaysOfWeekReadonly = original._isDaysOfWeekReadonly;
        _isHourOfDayReadonly = original._isHourOfDayReadonly;
        _isTimeZoneNameReadonly = original._isTimeZoneNameReadonly;
        _isBrandNameReadonly = original._isBrandNameReadonly;
    }
    #endregion

    #region Override
    /// <inheritdoc />
    protected override Type EqualityContract => typeof(PermissionedSupervisionReportConfiguration);
    #endregion

    #region Public
    /// <summary>
    /// Gets if sendReadonly.
    /// </summary>
    [DataMember(Name = "IsSendReadonly", EmitDefaultValue = false)]
    public bool IsSendReadonly { get => _isSendReadonly; init => _isSendReadonly = value; }

    /// <summary>
    /// Gets or sets IsEmailToReadonly.
    /// </summary>
    [DataMember(Name = "IsEmailToReadonly", EmitDefaultValue = false)]
    public bool IsEmailToReadonly { get => _isEmailToReadonly; init => _isEmailToReadonly = value; }

    /// <summary>
    /// Gets or sets Is DaysOfWeek is readonly.
    /// </summary>
    [DataMember(Name = "IsDaysOfWeekReadonly", EmitDefaultValue = false)]
    public bool IsDaysOfWeekReadonly { get => _isDaysOfWeekReadonly; init => _isDaysOfWeekReadonly = value; }

    /// <summary>
    /// Gets or sets Is HourOfDay is readonly.
    /// </summary>
    [DataMember(Name = "IsHourOfDayReadonly", EmitDefaultValue = false)]
    public bool IsHourOfDayReadonly { get => _isHourOfDayReadonly; init => _isHourOfDayReadonly = value; }

    /// <summary>
    /// Gets or sets Is TimeZoneName is readonly.
    /// </summary>
    [DataMember(Name = "IsTimeZoneNameReadonly", EmitDefaultValue = false)]
    public bool IsTimeZoneNameReadonly { get => _isTimeZoneNameReadonly; init => _isTimeZoneNameReadonly = value; }

    /// <summary>
    /// Gets or sets Is BrandName is readonly.
    /// </summary>
    [DataMember(Name = "IsBrandNameReadonly", EmitDefaultValue = false)]
    public bool IsBrandNameReadonly { get => _isBrandNameReadonly; init => _isBrandNameReadonly = value; }

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns>Data as string</returns>
    public override string ToString()
    {
        // The type name is fixed here, so a derived record that does not override ToString still
        // prints this name.
        var builder = new System.Text.StringBuilder(nameof(PermissionedSupervisionReportConfiguration));
        builder.Append(" { ");
        // PrintMembers always returns true here, so the output always ends with " }", as in
        // "PermissionedSupervisionReportConfiguration { ..., IsBrandNameReadonly = False }".
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Printmembers.
    /// </summary>
    /// <param name="builder">Builder.</param>
    /// <returns>Returns <c>true</c> if valid.</returns>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The separator is added only when the base printed something, so the text never starts
        // with ", ".
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append("IsSendReadonly = ");
        builder.Append(IsSendReadonly.ToString());

        builder.Append(", IsEmailToReadonly = ");
        builder.Append(IsEmailToReadonly.ToString());

        builder.Append(", IsDaysOfWeekReadonly = ");
        builder.Append(IsDaysOfWeekReadonly.ToString());

        builder.Append(", IsHourOfDayReadonly = ");
        builder.Append(IsHourOfDayReadonly.ToString());

        builder.Append(", IsTimeZoneNameReadonly = ");
        builder.Append(IsTimeZoneNameReadonly.ToString());

        builder.Append(", IsBrandNameReadonly = ");
        builder.Append(IsBrandNameReadonly.ToString());

        // The six flags are always printed, so there is always content before the closing brace.
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Must hash exactly the six flags that Equals compares, so equal records always give equal
        // hash codes. A new flag has to be added here, in Equals, in PrintMembers and in the copy
        // constructor.
        return HashCode.Combine(base.GetHashCode(), _isSendReadonly, _isEmailToReadonly, _isDaysOfWeekReadonly, _isHourOfDayReadonly, _isTimeZoneNameReadonly, _isBrandNameReadonly);
    }

    /// <inheritdoc />
    public virtual bool Equals(PermissionedSupervisionReportConfiguration? other)
    {
        // When both references are the same instance, the field comparisons are skipped.
        if (ReferenceEquals(this, other))
            return true;

        // The field comparisons below dereference other with no null check of their own. They rely
        // on this call returning false for null and for objects whose EqualityContract differs, so
        // a subtype instance never equals this type.
        if (!base.Equals(other))
            return false;

        return
        (EqualityComparer<bool>.Default.Equals(_isSendReadonly, other._isSendReadonly)) &&
        (EqualityComparer<bool>.Default.Equals(_isEmailToReadonly, other._isEmailToReadonly)) &&
        (EqualityComparer<bool>.Default.Equals(_isDaysOfWeekReadonly, other._isDaysOfWeekReadonly)) &&
        (EqualityComparer<bool>.Default.Equals(_isHourOfDayReadonly, other._isHourOfDayReadonly)) &&
        (EqualityComparer<bool>.Default.Equals(_isTimeZoneNameReadonly, other._isTimeZoneNameReadonly)) &&
        (EqualityComparer<bool>.Default.Equals(_isBrandNameReadonly, other._isBrandNameReadonly));
    }

    #endregion
}
