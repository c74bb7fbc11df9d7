using System;
using System.Runtime.Serialization;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core;
using GalrozaOne.Core.Backup9.BackupTargets;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Utility;
using GalrozaOne.Utility;
using Sprache;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    ///     Describes a configuration backup target
    /// </summary>
    public class ConfigurationTarget : ConfigurationNode, ILiteralParameter, IConfigurationKey
    {
        /// <summary>
        /// The first token is the key and the keyword picks the target kind; XOr commits once a
        /// keyword has started matching, so a prefix that only partly matches fails rather than
        /// trying the next choice.
        /// </summary>
        private static readonly Parser<(string, BackupTarget)> TargetIDParser =
            from id in CommonParsers.ValueParser(Parse.Char(' ')).Token()
            from target in Parse.String("volume").Then(_ => VolumeBackupTarget.Parser)
                .XOr(Parse.String("server").Then(_ => ServerBackupTarget.Parser))
                .XOr(Parse.String("path").Then(_ => PathBackupTarget.Parser)).Token()
            select (id, target);

        BackupTarget backupTarget;
        /// <summary>
        ///     Initializes a new instance of the <see cref="ConfigurationTarget" /> class from a literal
        /// </summary>
        /// <param name="literal">The literal</param>
        /// <param name="context">The context.</param>
        protected ConfigurationTarget(string literal, StreamingContext context)
        {
            // Parse throws on input that does not match, so no half-built instance is produced.
            var id = TargetIDParser.Parse(literal);
            Target = id.Item2;
            // The key comes from the literal, not from the target parser, so it is set after the
            // target is assigned.
            Target.Key = id.Item1;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConfigurationTarget"/> class.
        /// </summary>
        /// <param name="backupTarget"></param>
        public ConfigurationTarget(BackupTarget backupTarget) => Target = backupTarget;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConfigurationTarget" /> class.
        /// </summary>
        /// <param name="targetUnit">The target unit.</param>
        public ConfigurationTarget(TargetUnit targetUnit) => Target = BackupTarget.FromTargetUnit(targetUnit);
        /// <summary>
        /// The key is read through Target on every call, so a later change to Target changes the
        /// configuration key.
        /// </summary>
        public object ObjectConfigurationKey => Target.Key;
        
        /// <summary>
        /// Gets or sets the backup target.
        /// </summary>
        /// <value>
        /// The backup target.
        /// </value>
        public BackupTarget Target { get => backupTarget; set => backupTarget = value; }
        /// <summary>
        ///     Creates an object from its literal description
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns></returns>
        public static ConfigurationTarget FromLiteral(string literal) => new (literal, default);
        /// <summary>
        /// The output is only the target's own literal; whether it includes the key is decided by
        /// BackupTarget, not here.
        /// </summary>
        public string ToLiteralParameter() => Target.ToLiteralParameter();
    }
}
