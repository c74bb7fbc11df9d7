/*
 * Exposes read access to global values by key. The same lookup is reachable at /s9/configuration
 * and at the legacy /s9configuration path, which is hidden from documentation.
 */
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Server;

[ApiEntitlement("Configuration")]
[DynamicHandle]
[WebNamespace("/s9/configuration")]
[WebNamespace("/s9configuration")]
public interface IConfigurationPrilanixApi9
{
    [WebGet(UriTemplate = "/s9/configuration/{key}")]
    [Description("Gets a global value")]
    string GetGlobalValue(string key);

    [WebGet(UriTemplate = "/s9configuration/{key}")]
    [HideFromDocumentation]
    string LegacyGetGlobalValue(string key);
}
