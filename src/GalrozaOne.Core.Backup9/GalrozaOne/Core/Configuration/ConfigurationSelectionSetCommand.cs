using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Token = GalrozaOne.Language.Token;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Defines a command to execute
    /// </summary>
    [Description("[set «selection-set»] [-]«command»")]
    public class ConfigurationSelectionSetCommand : ILiteralParameter, IConfigurationKey, IConfigurationCommand
    {
        /// <summary>
        /// The command
        /// </summary>
        private readonly string _command;
        /// <summary>
        /// Whether to ignore the command result
        /// </summary>
        private readonly bool _ignoreResult;
        /// <summary>
        /// The set the command applies to
        /// </summary>
        private readonly string _selectionSet;


        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSelectionSetCommand"/> class.
        /// </summary>
        /// <param name="selectionSet">The selection set.</param>
        /// <param name="ignoreResult">if set to <c>true</c> [ignore result].</param>
        /// <param name="command">The command.</param>
        public ConfigurationSelectionSetCommand(string selectionSet, bool ignoreResult, string command)
        {
            // No checks are made here; only the literal constructor turns a failed parse into a
            // FormatException.
            _command = command;
            _ignoreResult = ignoreResult;
            _selectionSet = selectionSet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSelectionSetCommand"/> class.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <param name="context">The streaming context.</param>
        /// <exception cref="System.FormatException"></exception>
        protected ConfigurationSelectionSetCommand(string literal, StreamingContext context)
        {
            (_selectionSet, _ignoreResult, _command) = Parse(literal);
            // Parse returns a null set only when the grammar did not match, because a match
            // without a set directive gives "".
            if (SelectionSet == null)
                throw new FormatException();
        }

        /// <summary>
        /// The predicate returns true for every string, so this token adds no check of its own on
        /// the command text.
        /// </summary>
        private static readonly Token _commandToken = new StringToken(new Func<string, bool?>(s => true));

        /// <summary>
        /// Whitespace after the set directive may be empty, and an optional leading "-" is captured
        /// as "ignore" to mark the result as ignored.
        /// </summary>
        private static readonly Token _parserToken =
            Token.N.AndMaybe(CacheQueryGrammar.SetDirective, 1, 0)
                .And(Token.WS0N)
                .AndMaybe(new StringToken("-", false).CaptureAsValue("", "ignore"), 1, 0)
                .And(_commandToken.CaptureAs("command"));

        private static (string selectionSet, bool ignoreResult, string command) Parse(string literal)
        {
            var r = _parserToken.Parse(literal);
            if (r == null)
                return (null, false, null);
            // Only the presence of the "ignore" capture counts, not its empty value. Trimming
            // drops surrounding spaces, so "-  backup.sh " gives ignore = true and command
            // "backup.sh".
            return ((string)r["set"] ?? "", r["ignore"] != null, ((string)r["command"]).Trim());
        }

        /// <summary>
        /// <see cref="IConfigurationKey.ObjectConfigurationKey" />
        /// </summary>
        object IConfigurationKey.ObjectConfigurationKey => SelectionSet;

        /// <summary>
        /// Gets the command.
        /// </summary>
        public string Command => _command;

        /// <summary>
        /// Gets a value indicating whether to ignore the result.
        /// </summary>
        public bool IgnoreResult => _ignoreResult;

        /// <summary>
        /// Gets the selection set.
        /// </summary>
        public string SelectionSet => _selectionSet;

        /// <summary>
        /// Converts the parameter to its literal version. Deserialization can be Parser.GetParameter(...&lt;instance&gt;.ToLiteralParameter())
        /// </summary>
        public string ToLiteralParameter() => $"set {ConfigurationSelectionSetDefinition.EnquoteID(SelectionSet)} {(IgnoreResult ? "-" : "")}{Command}";
    }
}
