using GalrozaOne.Utility;
using System;

namespace GalrozaOne.Core.Configuration;

/// <seealso cref="GalrozaOne.Utility.ILiteralParameter" />
/// <seealso cref="GalrozaOne.Core.Configuration.IConfigurationCommand" />
[System.ComponentModel.Description("[-]«command»")]
public class ConfigurationCommand(bool ignoreResult, string command) : ILiteralParameter, IConfigurationCommand
{
    private readonly string _command = command;
    private readonly bool _ignoreResult = ignoreResult;

    /// <summary>
    /// Builds the command from its literal text; a leading dash sets IgnoreResult and is removed,
    /// so "-sync" gives command "sync" with failures ignored.
    /// </summary>
    protected ConfigurationCommand(string literal, System.Runtime.Serialization.StreamingContext context) : this(false, literal)
    {
        if (literal.StartsWith("-"))
        {
            _ignoreResult = true;
            _command = literal[1..];
        }
    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public string Command => _command;

    /// <summary>
    /// Gets a value indicating whether [ignore result].
    /// </summary>
    /// <value>
    /// <c>true</c> if [ignore result]; otherwise, <c>false</c>.
    /// </value>
    public bool IgnoreResult => _ignoreResult;

    /// <summary>
    /// Tos the literal parameter.
    /// </summary>
    public string ToLiteralParameter()
    {
        // Writes the dash back first so the output parses again to the same command and flag.
        var literalDash = IgnoreResult ? "-" : "";
        return literalDash + Command;
    }
}
