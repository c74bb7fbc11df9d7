/*
 * Serves the agent's local status web pages and a JSON status endpoint. ProcessRequest routes by
 * path: "/status" renders index.html, "/a9/status" returns a serialized ServiceStatus, the root
 * redirects to "status" or "setup", and "/s/" serves embedded resources. Any other path returns
 * null. HTML pages are read from resources stored beside PagesRoot and filled in by
 * String2.Format. The values come from a dictionary that CreateValues, AddServers and AddDrives
 * rebuild from the LogBuffer's current state on every render.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Serialization;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Security;
using GalrozaOne.Core.Security.Certificates.Store;
using GalrozaOne.Dimensional;
using GalrozaOne.Engine.Status.Pages;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Serialization;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using Console = System.Console;

[LightDispose]
internal sealed class StatusRequestHandler : IHttpRequestHandler, IDisposable, IAutoDisposable
{
    /// <summary>
    /// The only source this handler reads for client information, the agent API, the log snapshot
    /// and the log sequence. It is passed in by the caller.
    /// </summary>
    private readonly LogBuffer logBuffer;
    /// <summary>
    /// Built once per handler and reused for every JSON status response.
    /// </summary>
    private readonly Serializer serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.Default, DataContractSerializationMapperOptions.Default);
    public StatusRequestHandler(LogBuffer logBuffer)
    {
        this.logBuffer = logBuffer;
    }

    #region Dispose

    /// <summary>
    /// This hook does nothing with the LogBuffer or serializer the handler holds.
    /// </summary>
    void IAutoDisposable.LightDispose(bool disposing)
    {
    }

    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }
    #endregion
    /// <summary>
    /// A null return means the request is not handled here. The exact-path checks run before the
    /// "/s/" prefix check.
    /// </summary>
    public HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context)
    {
        if (request.AbsolutePath is "/status" or "/status/")
            return RespondPage(request, "index.html");

        if (request.AbsolutePath == "/a9/status")
            return GetJsonStatus(request);

        // Also covers a missing client information, because `?.` then yields null and the redirect
        // goes to "setup".
        if (request.AbsolutePath is "/" or "" or null)
        {
            var clientInformation = logBuffer.GetClientInformation();
            return Redirect(request, clientInformation?.Credential != null ? "status" : "setup");
        }
        if (!request.AbsolutePath.StartsWith("/s/"))
            return null;
        // Drops the "/s/" prefix, so "/s/app.js" serves the "app.js" resource; one the engine doesn't hold (the
        // agent's setup page assets) is left to the next handler.
        var pageName = request.AbsolutePath.Substring(3);
        // Checking the resource first lets a missing asset fall through to another handler instead
        // of failing inside RespondPage.
        return ReadPageBytes(pageName) == null ? null : RespondPage(request, pageName);
    }

    /// <summary>
    /// When client information is not loaded yet, every field from it is null and
    /// AccountAuthenticated is false.
    /// </summary>
    private HttpResponse GetJsonStatus(HttpRequest request)
    {
        var clientInformation = logBuffer.GetClientInformation();
        var agentStatus = AgentStatus.Load();
        var status = new ServiceStatus
        {
            AccountName = clientInformation?.AccountName,
            DisplayAccountName = clientInformation?.DisplayAccountName,
            AccountAuthenticated = clientInformation?.Credential != null,
            AgentVersion = clientInformation?.Agent.Version.Value,
            AgentStatusStep = agentStatus?.Step,
            Servers = clientInformation?.ServerStatus,
            ServiceLog = FormatLog(logBuffer.Snapshot())
        };
        var response = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
        response.SetHeader("Content-Type", "application/json.arxone");
        serializer.Serialize(response.ContentStream, status);
        return response;
    }

    private HttpResponse RespondPage(HttpRequest request, string pageName)
    {
        var response = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
        var encoding = Encoding.UTF8;
        var contentStream = response.ContentStream;
        // HTML pages go through template substitution and are re-encoded as UTF-8. Any other file,
        // such as a script, is written as raw resource bytes unchanged.
        if (pageName.EndsWith(".html"))
        {
            var text = ReplaceValues(ReadPageText(pageName, null));
            var bytes = encoding.GetBytes(text);
            contentStream.Write(bytes);
        }
        else
        {
            var bytes = ReadPageBytes(pageName);
            contentStream.Write(bytes);
        }
        response.SetContentTypeFromFileName(pageName);
        return response;
    }

    /// <summary>
    /// The optional transform runs on the full decoded text, after the whole resource has been
    /// read.
    /// </summary>
    private static string ReadPageText(string pageName, Func<string, string>? transform)
    {
        using var reader = new StreamReader(new MemoryStream(ReadPageBytes(pageName)));
        var text = reader.ReadToEnd();
        if (transform != null)
            text = transform(text);
        return text;
    }

    /// <summary>
    /// Looks up the plain name first, then the same name with an "s." prefix. For example, "app.js"
    /// falls back to "s.app.js". The result is null when neither resource exists.
    /// </summary>
    private static byte[] ReadPageBytes(string pageName) => typeof(PagesRoot).GetSiblingResourceBytes(pageName) ??
                                                          typeof(PagesRoot).GetSiblingResourceBytes("s." + pageName);

    /// <summary>
    /// A fresh values dictionary is built for each render, so a reloaded page shows current
    /// accounts, servers and drives.
    /// </summary>
    private string ReplaceValues(string template)
    {
        var clientInformation = logBuffer.GetClientInformation();
        var values = CreateValues(logBuffer, clientInformation);
        AddServers(clientInformation, values);
        AddDrives(values);
        return String2.Format(template, values);
    }

    /// <summary>
    /// creates the dictionary.
    /// </summary>
    private static Dictionary<string, object?> CreateValues(LogBuffer logBuffer, PrilanixClientInformation? clientInformation)
    {
        var agentApi = logBuffer.GetAgentApi();
        var agentStatus = AgentStatus.Load();
        var values = new Dictionary<string, object?> { { "", "" } };
        // Gives "(agent still loading)" before client information exists, and "(no account
        // configured)" when the display formatter returns null.
        values.Add("AccountName", clientInformation == null ? "(agent still loading)" : AccountNameFormatter.Default.ToDisplay(clientInformation.AccountName) ?? "(no account configured)");
        // These values are CSS display keywords. The dissociate element is shown ("inline") only
        // when an account is set and can be unconfigured. ShowSetup shows the setup block only
        // when no account name exists.
        values.Add("HideDissociate", clientInformation is { CanUnconfigureAccount: true, AccountName: not null } ? "inline" : "none");
        values.Add("ShowSetup", clientInformation?.AccountName != null ? "none" : "block");
        values.Add("AccountAuthenticated", clientInformation != null ? (clientInformation.Credential == null ? "NOT authenticated" : "authenticated") : "(agent still loading)");
        values.Add("AgentVersion", (clientInformation?.Agent.Version.Value.ToString() ?? "(agent still loading)"));
        values.Add("AgentHost", clientInformation?.Agent.Host.Value ?? "(agent still loading)");
        values.Add("AgentOS", clientInformation?.Agent.SystemInformation.Value.DisplayName ?? "(agent still loading)");

        // Four cores gives "(4 core(s))". An unknown core count leaves the placeholder empty.
        values.Add("AgentNProc", clientInformation?.AgentCores == null ? "" : $"({clientInformation.AgentCores} core(s))");
        // Yields "ok" when GetAgentApi returns an object and "cancel" when it returns null.
        values.Add("AgentStatus", (agentApi is not {} ? "cancel" : "ok"));
        values.Add("ServiceLog", FormatLog(logBuffer.Snapshot()));
        values.Add("LogSize", logBuffer.GetSequence());
        values.Add("AgentStatusStep", agentStatus?.Step);
        values.Add("ServiceName", PlatformProvider.GetImplementation<IServiceRunner>().ServiceName);
        return values;
    }

    /// <summary>
    /// Fills exactly ten slots, Disk0 to Disk9. With three drives, slots 0–2 get "table-row" and
    /// their details, and slots 3–9 get only Display "none". Drives past the tenth are not shown.
    /// </summary>
    private static void AddDrives(Dictionary<string, object?> values)
    {
        int index;
        DriveInformation? drive;
        var drivesInformation = GetDrives(ServiceProviderUtility.AsService<IDriveFileSystem9>(UnifiedFileSystem9.Local));
        for (index = 0; index < 10; index++)
            if( index < drivesInformation.Count)
            {
                drive = drivesInformation[index];
                values[$"Disk{index}Display"] = $"table-row";
                values[$"Disk{index}Name"] = drive.MountPoint.ToPlatform();
                values[$"Disk{index}Size"] = drive.TotalSpace is { } totalSpace ? (SizeValue) totalSpace : "–";
                // Lifted nullable subtraction: if either total or available space is unknown, the
                // difference is null and the cell shows "–".
                values[$"Disk{index}Use"] = drive.TotalSpace - drive.AvailableSpace is { } usedSpace ? (SizeValue) usedSpace : "–";
                values[$"Disk{index}Available"] = drive.AvailableSpace is { } availableSpace ? (SizeValue) availableSpace : "–";
            }
            else
                values[$"Disk{index}Display"] = "none";
    }

    /// <summary>
    /// Uses the same ten-slot pattern as AddDrives. With no client information, or past the end of
    /// ServerStatus, a slot only gets Display "none".
    /// </summary>
    private static void AddServers(PrilanixClientInformation? clientInformation, Dictionary<string, object?> values)
    {
        string? tls;
        for (var index = 0; index < 10; index++)
        {
            if(clientInformation is not null)
            {
                var server = index < clientInformation.ServerStatus.Length ? clientInformation.ServerStatus[index] : null;
                if(server is not null)
                {
                    // Stays "unknown" when no TLS protocol has been recorded for the connection.
                    tls = "unknown";
                    if( server.TlsProtocol is { } protocol)
                    {
                        var (channelType, version) = protocol.GetTypeAndVersion();
                        tls = $"{channelType} {version}";
                    }
                    values[$"Server{index}Display"] = "table-row";
                    values[$"Server{index}Name"] = ServerNode.GetNiceServerName(server.Uri.Host);
                    // Left empty when the mirror host equals the main host, so the mirror note
                    // appears only for a distinct mirror.
                    values[$"Server{index}Mirror"] = server.MirrorUri.Host != server.Uri.Host ? "(mirror " + ServerNode.GetNiceServerName(server.MirrorUri.Host) + ")" : "";
                    values[$"Server{index}Status"] = server.ConnectionStatus;
                    values[$"Server{index}Tls"] = tls;
                    values[$"Server{index}Certificate"] = server.AuthenticationCertificate?.SubjectName.Name;
                    // Gives "ok" only when a certificate is present and CoreCertificates
                    // classifies it as a server or appliance certificate. Otherwise it gives
                    // "cancel".
                    values[$"Server{index}CertificateValid"] = server.AuthenticationCertificate is { } certificate && CoreCertificates.IsServerOrApplianceCertificate(certificate) ? "ok" : "cancel";
                    // Skips the hiding assignment below, which only runs for empty slots.
                    continue;
                }
            }
            values[$"Server{index}Display"] = "none";
        }
    }

    /// <summary>
    /// Lists drives below the local "file" root and drops each drive whose details cannot be read.
    /// A failure of the whole listing gives an empty list, so the page hides every disk row instead
    /// of failing.
    /// </summary>
    private static IReadOnlyList<DriveInformation> GetDrives(IDriveFileSystem9 driveFileSystem)
    {
        try
        {
            return driveFileSystem.GetDrivesBelow(EntryPath.Absolute("localhost", new[] { "file" }), null, null).Select(path => GetDriveInformation(driveFileSystem, path)).WhereNonNull().List();
        }
        catch (FileSystem9Exception)
        {
            return Array.Empty<DriveInformation>();
        }
    }

    private static DriveInformation? GetDriveInformation(IDriveFileSystem9 driveFileSystem, EntryPath path)
    {
        try
        {
            return driveFileSystem.GetDriveInformation(path, null, null);
        }
        catch (FileSystem9Exception)
        {
            return null;
        }
    }

    private static HttpResponse Redirect(HttpRequest request, string url)
    {
        var response = new HttpResponse(HttpStatusCode.TemporaryRedirect, request.HttpVersion);
        response.AddHeader("Location", request.AbsoluteUri + url);
        return response;
    }

    /// <summary>
    /// Emits one line per value across all entries, in entry order, using each value's string form.
    /// </summary>
    private static string FormatLog(ImmutableArray<Log9Entry> entries)
    {
        var builder = entries.SelectMany(e => e.Values).Aggregate(new StringBuilder(), (s, kv) => s.AppendLine(kv.Value.StringValue));
        return builder.ToString();
    }

    /// <summary>
    /// Ends every line, including the last, with a newline.
    /// </summary>
    private static string FormatLog(IReadOnlyCollection<string> lines)
    {
        var builder = lines.Aggregate(new StringBuilder(), (s, l) => s.AppendLine(l));
        return builder.ToString();
    }
}
