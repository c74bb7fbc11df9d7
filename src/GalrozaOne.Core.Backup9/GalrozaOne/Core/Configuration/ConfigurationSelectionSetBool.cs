using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using Token = GalrozaOne.Language.Token;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Defines a boolean value to be set
    /// </summary>
    [Description("[set «selection-set»] true|false")]
    public class ConfigurationSelectionSetBool : ILiteralParameter, IConfigurationKey
    {
        /// <summary>
        /// The set identifier
        /// </summary>
        private readonly string _id;
        /// <summary>
        /// The value
        /// </summary>
        private readonly bool _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSelectionSetBool"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public ConfigurationSelectionSetBool(string id, bool value)
        {
            _id = id;
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSelectionSetBool"/> class.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <param name="streamingContext">The streaming context.</param>
        /// <exception cref="System.FormatException"></exception>
        protected ConfigurationSelectionSetBool(string literal, StreamingContext streamingContext)
        {
            // A literal that does not match the grammar yields null and becomes a FormatException,
            // so an instance never holds a half-parsed value.
            var r = _parserToken.Parse(literal);
            if (r == null)
                throw new FormatException();
            // The set directive is optional, so a bare "true" or "false" gets an empty identifier
            // rather than null.
            _id = (string)r["set"] ?? "";
            // The capture can only be one of the two grammar words, so bool.Parse sees "true" or
            // "false" here.
            _value = bool.Parse((string)r["bool"]);
        }

        /// <summary>
        /// <see cref="IConfigurationKey.ObjectConfigurationKey" />
        /// </summary>
        object IConfigurationKey.ObjectConfigurationKey => ID;

        /// <summary>
        /// Gets the set identifier.
        /// </summary>
        public string ID => _id;

        /// <summary>
        /// Gets the value.
        /// </summary>
        public bool Value => _value;

        /// <summary>
        /// Converts the parameter to its literal version. Deserialization can be Parser.GetParameter(...&lt;instance&gt;.ToLiteralParameter())
        /// </summary>
        public string ToLiteralParameter()
        {
            // bool.ToString gives "True"/"False"; lower-casing keeps the written word the same as
            // the grammar's "true"/"false" spelling.
            return "set " + ConfigurationSelectionSetDefinition.EnquoteID(ID) + ": " + Value.ToString(CultureInfo.InvariantCulture).ToLower();
        }

        /// <summary>
        /// The parser token
        /// </summary>
        private static readonly Token _parserToken =
            Token.N.AndMaybe(CacheQueryGrammar.SetDirective.And(Token.WS1N), 1, 0)
                .And(new OrToken("~true", "~false").CaptureAs("bool"));
    }
}
