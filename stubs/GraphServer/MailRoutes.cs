// Stand-in for Microsoft Graph's mail routes that the Outlook part of the Azure FS9 plug-in calls beyond reading
// listings (Program.cs): a message read whole as JSON, messages created from their JSON, mail folders created and
// deleted, messages deleted, attachments added in one request or through an upload session, and JSON batches ($batch,
// each request of a batch sent to this server again). The messages stay <mail>/<user>/<folder>/…/<name>.eml, read and
// written with MimeKit.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using MimeKit;

namespace GalrozaOne.Stubs.GraphServer;

internal sealed partial class GraphServer
{
    private readonly ConcurrentDictionary<string, AttachmentUpload> attachmentUploads = new();
    private static readonly HttpClient BatchClient = new();

    private sealed record AttachmentUpload(string User, string Message, JsonNode Item, MemoryStream Content);

    /// <summary>
    /// The mail routes below users/{user}/ that write, and a message read whole; false for the others.
    /// </summary>
    private bool MailRoute(HttpListenerRequest request, HttpListenerResponse response, string user, string[] rest)
    {
        switch (request.HttpMethod, rest.FirstOrDefault(), rest.Length)
        {
            case ("POST", "mailFolders", 1):
                CreateMailFolder(request, response, user, "");
                return true;
            case ("POST", "mailFolders", 3) when rest[2] == "childFolders":
                CreateMailFolder(request, response, user, RelativeOfId(user, rest[1]));
                return true;
            case ("POST", "mailFolders", 3) when rest[2] == "messages":
                CreateMessage(request, response, user, RelativeOfId(user, rest[1]));
                return true;
            case ("DELETE", "mailFolders", 2):
                var folder = MailPath(user, RelativeOfId(user, rest[1]));
                if (!Directory.Exists(folder))
                    throw new DirectoryNotFoundException(rest[1]);
                Directory.Delete(folder, true);
                response.StatusCode = (int)HttpStatusCode.NoContent;
                return true;
            case ("GET", "messages", 2):
                Json(response, HttpStatusCode.OK, FullMessageJson(user, MessageFile(user, rest[1])));
                return true;
            case ("DELETE", "messages", 2):
                File.Delete(MessageFile(user, rest[1]));
                response.StatusCode = (int)HttpStatusCode.NoContent;
                return true;
            case ("POST", "messages", 3) when rest[2] == "attachments":
                var attachment = ReadJson(request);
                AddAttachment(MessageFile(user, rest[1]), attachment, Convert.FromBase64String((string?)attachment["contentBytes"] ?? ""));
                Json(response, HttpStatusCode.Created, attachment);
                return true;
            case ("POST", "messages", 4) when rest[2] == "attachments" && rest[3] == "createUploadSession":
                MessageFile(user, rest[1]);
                var session = RandomNumberGenerator.GetHexString(32, true);
                var item = ReadJson(request)["attachmentItem"] ?? throw new ArgumentException("attachmentItem");
                attachmentUploads[session] = new AttachmentUpload(user, rest[1], item, new MemoryStream());
                Json(response, HttpStatusCode.Created, new JsonObject
                {
                    ["uploadUrl"] = $"{Root(request)}mail-upload/{session}",
                    ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"),
                });
                return true;
        }
        return false;
    }

    /// <summary>
    /// A chunk of an attachment's upload session (Content-Range: bytes a-b/total); the last one adds the attachment.
    /// </summary>
    private void AttachmentUploadRoute(HttpListenerRequest request, HttpListenerResponse response, string session)
    {
        if (!attachmentUploads.TryGetValue(session, out var upload))
            throw new KeyNotFoundException(session);
        var contentRange = request.Headers["Content-Range"] ?? throw new ArgumentException("Content-Range");
        var rangeAndTotal = contentRange["bytes ".Length..].Split('/');
        var bounds = rangeAndTotal[0].Split('-');
        var (start, end, total) = (long.Parse(bounds[0]), long.Parse(bounds[1]), long.Parse(rangeAndTotal[1]));
        lock (upload)
        {
            upload.Content.Position = start;
            request.InputStream.CopyTo(upload.Content);
        }
        if (end + 1 < total)
        {
            Json(response, HttpStatusCode.OK, new JsonObject { ["nextExpectedRanges"] = new JsonArray($"{end + 1}-") });
            return;
        }
        attachmentUploads.TryRemove(session, out _);
        AddAttachment(MessageFile(upload.User, upload.Message), upload.Item, upload.Content.ToArray());
        response.StatusCode = (int)HttpStatusCode.Created;
    }

    /// <summary>
    /// $batch: each request is sent to this server again, with the batch's authorization; text answers come back in base64.
    /// </summary>
    private static void Batch(HttpListenerRequest request, HttpListenerResponse response)
    {
        var responses = new JsonArray();
        foreach (var batched in ReadJson(request)["requests"]?.AsArray() ?? [])
        {
            var message = new HttpRequestMessage(new HttpMethod((string?)batched!["method"] ?? "GET"), $"{Root(request)}v1.0/{((string?)batched["url"])?.TrimStart('/')}");
            message.Headers.TryAddWithoutValidation("Authorization", request.Headers["Authorization"]);
            if (batched["body"] is { } body)
            {
                var contentType = (string?)batched["headers"]?["Content-Type"] ?? "application/json";
                message.Content = new StringContent(body is JsonValue value && contentType.StartsWith("text/") ? (string)value! : body.ToJsonString());
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            using var answer = BatchClient.Send(message);
            var bytes = answer.Content.ReadAsByteArrayAsync().Result;
            var answerType = answer.Content.Headers.ContentType?.MediaType ?? "application/json";
            responses.Add(new JsonObject
            {
                ["id"] = (string?)batched["id"],
                ["status"] = (int)answer.StatusCode,
                ["headers"] = new JsonObject { ["Content-Type"] = answerType },
                ["body"] = bytes.Length == 0 ? null : answerType.Contains("json") ? JsonNode.Parse(bytes) : Convert.ToBase64String(bytes),
            });
        }
        Json(response, HttpStatusCode.OK, new JsonObject { ["responses"] = responses });
    }

    private void CreateMailFolder(HttpListenerRequest request, HttpListenerResponse response, string user, string parent)
    {
        if (!Directory.Exists(MailPath(user, parent)))
            throw new DirectoryNotFoundException(parent);
        var name = (string?)ReadJson(request)["displayName"] ?? throw new ArgumentException("displayName");
        var relative = Combine(parent, name);
        if (!Safe(name) || Directory.Exists(MailPath(user, relative)))
        {
            Error(response, HttpStatusCode.Conflict, "ErrorFolderExists", $"A folder with the specified name already exists: {name}");
            return;
        }
        Directory.CreateDirectory(MailPath(user, relative));
        Json(response, HttpStatusCode.Created, MailFolderJson(user, relative));
    }

    /// <summary>
    /// A message made from its JSON (subject, addresses, dates, body), kept as a new .eml file of the folder.
    /// </summary>
    private void CreateMessage(HttpListenerRequest request, HttpListenerResponse response, string user, string folder)
    {
        if (!Directory.Exists(MailPath(user, folder)))
            throw new DirectoryNotFoundException(folder);
        var json = ReadJson(request);
        var message = new MimeMessage { Subject = (string?)json["subject"] ?? "" };
        if ((string?)json["internetMessageId"] is { Length: > 0 } messageId)
            message.MessageId = messageId.Trim('<', '>');
        if (json["from"] is { } from)
            message.From.Add(Address(from));
        foreach (var to in json["toRecipients"]?.AsArray() ?? [])
            message.To.Add(Address(to!));
        foreach (var cc in json["ccRecipients"]?.AsArray() ?? [])
            message.Cc.Add(Address(cc!));
        if (DateTimeOffset.TryParse((string?)json["sentDateTime"], out var sent))
            message.Date = sent;
        var isHtml = string.Equals((string?)json["body"]?["contentType"], "html", StringComparison.OrdinalIgnoreCase);
        message.Body = new TextPart(isHtml ? "html" : "plain") { Text = (string?)json["body"]?["content"] ?? "" };
        var file = Path.Combine(MailPath(user, folder), RandomNumberGenerator.GetHexString(16, true) + ".eml");
        message.WriteTo(file);
        Json(response, HttpStatusCode.Created, FullMessageJson(user, file));
    }

    private static MailboxAddress Address(JsonNode recipient)
        => new((string?)recipient["emailAddress"]?["name"] ?? "", (string?)recipient["emailAddress"]?["address"] ?? "");

    /// <summary>
    /// The file attachment (name, content type, inline or not) added to the message as a part of its own.
    /// </summary>
    private static void AddAttachment(string file, JsonNode attachment, byte[] content)
    {
        var message = MimeMessage.Load(file);
        var part = new MimePart((string?)attachment["contentType"] ?? "application/octet-stream")
        {
            Content = new MimeContent(new MemoryStream(content)),
            ContentDisposition = new ContentDisposition((bool?)attachment["isInline"] == true ? ContentDisposition.Inline : ContentDisposition.Attachment),
            ContentTransferEncoding = ContentEncoding.Base64,
            FileName = (string?)attachment["name"],
        };
        if (message.Body is Multipart { ContentType.MediaSubtype: "mixed" } mixed)
            mixed.Add(part);
        else
            message.Body = new Multipart("mixed") { message.Body, part };
        message.WriteTo(file);
    }

    private string MessageFile(string user, string id)
    {
        var file = MailPath(user, RelativeOfId(user, id));
        if (!File.Exists(file))
            throw new FileNotFoundException(id);
        return file;
    }

    /// <summary>
    /// A message as Graph gives it when asked for it alone: the listing's members, with its addresses, dates and body.
    /// </summary>
    private JsonObject FullMessageJson(string user, string file)
    {
        var json = MessageJson(user, file);
        var message = MimeMessage.Load(file);
        JsonNode Recipient(MailboxAddress address) => new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = address.Name, ["address"] = address.Address } };
        json["internetMessageId"] = message.MessageId is { } messageId ? $"<{messageId}>" : null;
        json["from"] = message.From.Mailboxes.Select(Recipient).FirstOrDefault();
        json["toRecipients"] = new JsonArray(message.To.Mailboxes.Select(Recipient).ToArray<JsonNode?>());
        json["ccRecipients"] = new JsonArray(message.Cc.Mailboxes.Select(Recipient).ToArray<JsonNode?>());
        var date = message.Headers.Contains(HeaderId.Date) ? message.Date.UtcDateTime.ToString("o") : null;
        json["sentDateTime"] = date;
        json["receivedDateTime"] = date;
        json["hasAttachments"] = message.Attachments.Any();
        json["body"] = message.HtmlBody is { } html
            ? new JsonObject { ["contentType"] = "html", ["content"] = html }
            : new JsonObject { ["contentType"] = "text", ["content"] = message.TextBody ?? "" };
        return json;
    }
}
