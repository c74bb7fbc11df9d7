/*
 * Declares two read-only HTTP endpoints for an account's change history, both under
 * /s9/{account}/ct and gated by the ChangeTrack entitlement. GetFirstChangeDateTime can supply a
 * from value, and GetChanges lists the entries between from and to.
 */
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server;

[WebNamespace("/s9/{account}/ct")]
[ApiEntitlement("ChangeTrack")]
[DynamicHandle]
public interface IChangeTrackPrilanixApi9
{
    /// <summary>
    /// The result is nullable, so callers must handle the case where no time is returned.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/ct/first")]
    [Description("Gets time of the first recorded change")]
    DateTimeOffset? GetFirstChangeDateTime([MessageParameter(Name = "account")] AccountName? account = null);

    [WebGet(UriTemplate = "/s9/{account}/ct?from={from}&to={to}")]
    [Description("Get all account changes within specified interval")]
    [PreferredMimeType("text/plain")]
    EntryChange[] GetChanges(DateTimeOffset from, DateTimeOffset to, [MessageParameter(Name = "account")] AccountName? account = null);
}
