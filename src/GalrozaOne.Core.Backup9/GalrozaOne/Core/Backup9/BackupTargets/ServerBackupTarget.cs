/*
 * Parses a text definition of an online or on-box server backup target into a ServerBackupTarget
 * and writes it back out in the same keyword order. The storage descriptor and target unit are
 * built from the parsed host, port and server type. ApplyLimitAndDelay puts the bandwidth limit
 * and a random start delay onto a backup session.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Utility;
using GalrozaOne.Security;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using Sprache;

namespace GalrozaOne.Core.Backup9.BackupTargets;

public class ServerBackupTarget : BackupTarget
{
    /// <summary>
    /// Matches the words "random delay" and then a digit string. A number too large for int gives
    /// null instead of failing the parse; for example, "random delay 30" yields 30.
    /// </summary>
    private static readonly Parser<int?> _randomDelay =
        from r in Parse.String("random").Token()
        from t in Parse.String("delay").Token()
        from n in Parse.Number.Token().Select(n => { int v; return int.TryParse(n, out v) ? v: (int?)null; })
        select n;

    /// <summary>
    /// The host runs up to the next space, so a host value cannot contain spaces.
    /// </summary>
    private static readonly Parser<string> _host =
        from t in Parse.String("host").Token()
        from host in Parse.Many(Parse.CharExcept(" ")).Text().Token()
        select host;

    /// <summary>
    /// Unlike the other numeric parsers, this one uses int.Parse, so a digit string too large for
    /// int throws instead of giving null.
    /// </summary>
    private static readonly Parser<int> _port =
        from t in Parse.String("port").Token()
        from port in Parse.Number.Token().Select(int.Parse)
        select port;
    private static readonly Parser<long?> _limit =
        from t in Parse.String("limit").Token()
        from n in Parse.Number.Token().Select(n => { long l; return long.TryParse(n, out l) ? l: (long?)null; })
        select n;

    public static readonly Parser<BackupTarget> Parser =
        from type in Parse.Text(Parse.Or(Parse.String("online"), Parse.String("onbox"))).Token()
        from label in CommonParsers.ValueParser(Parse.Char(' ')).Token()
        from host in (from h in _host.Optional() select h)
        from port in (from p in _port.Optional() select p)
        from limit in (from l in _limit.Optional() select l)
        from randomDelay in (from delay in _randomDelay.Optional() select delay)
	from acl in AclParser
        select new ServerBackupTarget
        {
            ServerType = type switch
            {
                "online" => BackupTargetType.Online,
                "onbox" => BackupTargetType.OnBox,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Invalid server type")
            },
            ServerUri = host.IsDefined ? new Uri("prilanix" + "://" + host.Get() + (port.IsDefined ? ":" + port.Get() : "")) : null,
            Limit = limit.GetOrDefault(),
            Label = label,
            Acl = acl ?? GetDefaultAcl(),
            RandomDelay = randomDelay.GetOrDefault(),
        };

    /// <summary>
    /// Both server types take their default ACL from the Online type.
    /// </summary>
    private static bool GetDefaultAcl()
    {
        return BackupTargetType.Online.DefaultAcl();
    }

    /// <summary>
    /// Gets the server URI.
    /// </summary>
    /// <value>
    /// The server URI.
    /// </value>
    [CanBeNull]
    public Uri ServerUri { get; init; }

    /// <inheritdoc />
    protected override bool DefaultAcl => GetDefaultAcl();

    /// <summary>
    /// Gets the limit.
    /// </summary>
    /// <value>
    /// The limit.
    /// </value>
    public long? Limit { get; init; }

    /// <summary>
    /// Gets the type of the server.
    /// </summary>
    /// <value>
    /// The type of the server.
    /// </value>
    public BackupTargetType ServerType { get; init; }

    /// <summary>
    /// Gets the delay for (online) remote operations.
    /// </summary>
    /// <value>
    /// The random delay.
    /// </value>
    public int? RandomDelay { get; init; }

    /// <inheritdoc />
    public override TargetUnit TargetUnit
    {
        get
        {
            // Passes the on-box flag so the descriptor path differs by server type; the label,
            // key, limit and ACL are copied onto the new unit.
            var uri = ServerUri;
            return TargetUnit.Create(StorageDescriptor9.Online(uri, ServerType == BackupTargetType.OnBox).Path, false) with
            {
                Label = Label,
                Key = Key,
                Limit = Limit,
                Acl = Acl
            };
        }
    }

    /// <inheritdoc />
    public override StorageDescriptor9 GetStorageDescriptor(bool integrationBackup = false, AccountName accountName = null)
    {
        var uri = ServerUri;
        return StorageDescriptor9.Online(uri, ServerType == BackupTargetType.OnBox);
    }

    private string GetServer()
    {
        return ServerType switch
        {
            BackupTargetType.Online => "online",
            BackupTargetType.OnBox => "onbox",
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private string GetHost()
    {
        // An empty string means no host clause is written.
        return ServerUri == null || ServerUri.Host.IsNullOrEmpty() ? "" : "host " + ServerUri.Host;
    }

    private string GetPort()
    {
        // For this custom scheme, Uri reports -1 when no port was given, so no port clause is
        // written.
        return (ServerUri == null || ServerUri.Port == -1) ? "" : "port " + ServerUri.Port;
    }

    private string GetLimit()
    {
        return (!Limit.HasValue) ? "" : $"limit {Limit}";
    }
    private string GetRandomDelay()
    {
        return (!RandomDelay.HasValue) ? "" : $"random delay {RandomDelay}";
    }

    /// <inheritdoc />
    protected override IEnumerable<string> GetLiteralParametersParts()
    {
        // The parts follow the order the parser expects, and absent optional clauses appear as
        // empty strings.
        return new ReadOnlyArrayList<string>(new[]
        {
            Key.EnquoteIfNecessary(),
            "server", GetServer(),
            GetLabel(),
            GetHost(), GetPort(), GetLimit(), GetRandomDelay(), GetAcl()
        });
    }

    internal override BackupSession ApplyLimitAndDelay(BackupSession session, bool integrationBackup, AccountName accountName)
    {
        // The limit and delay are set on the clone of the base result, not on the session passed
        // in.
        var result = base.ApplyLimitAndDelay(session, integrationBackup, accountName).Clone();
        result.SetBandwidthLimit(Limit);
        result.SetRandomDelay(GetRandomDelayTimeSpan());
        return result;
    }

    /// <summary>
    /// An explicit value wins, even 0. For example, RandomDelay 5 gives 5 minutes; with no value,
    /// an Online target gets 15 minutes and an OnBox target gets zero.
    /// </summary>
    private TimeSpan GetRandomDelayTimeSpan()
    {
        if (RandomDelay.HasValue)
            return RandomDelay.Value.Minutes();
        if (ServerType == BackupTargetType.Online)
            return 15.Minutes();
        return TimeSpan.Zero;
    }

    /// <inheritdoc />
    protected override string DefaultKey()
    {
        var seed = ToLiteralParameter();
        // The key is built from the hash of the literal plus a random int, encoded as Base64 and
        // cut to 5 characters, so each call can give a different key.
        return "serv" + System.Convert.ToBase64String(BitConverter.GetBytes((seed + RandomGenerator.GenerateInt(int.MaxValue)).GetHashCode())).Substring(0, 5);
    }
}
