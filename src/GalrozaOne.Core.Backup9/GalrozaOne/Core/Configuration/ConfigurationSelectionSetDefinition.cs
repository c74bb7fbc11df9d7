/*
 * Represents a selection set configuration entry and converts it to and from a text literal of the
 * form "set «id» «label» [with color «color»]". The protected literal constructor parses the text
 * with the grammar token into an id, label and color tuple. It then chains through the private
 * tuple constructor to the public one. ToLiteralParameter rebuilds the same form, so parsing its
 * output gives back the same id, label and color.
 */
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Language;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Core.Configuration
{
    [Description("set «selection-set» «label» [with color «color»]"), DataContract(Name = nameof(ConfigurationSelectionSetDefinition))]
    public partial class ConfigurationSelectionSetDefinition : SelectionSetSummary, ILiteralParameter, IConfigurationKey
    {
        /// <summary>
        /// Optional suffix: the words "with" and "color" followed by a hex color, captured under
        /// "color".
        /// </summary>
        private static readonly Token ColorToken = Token.N > "~with" > "~color" > CacheQueryGrammar.HexColor.CaptureAs("color");

        // set «id» «label» [with color «color»]
        private static readonly Token Token = Token.N & CacheQueryGrammar.SetDirective > Token.Text.KeepCaptureAs("label").AndMaybe(ColorToken, 1, 0);

        /// <summary>
        /// Default returns this same dictionary instance, so changes made through Default alter the
        /// shared entries for every caller.
        /// </summary>
        private static readonly IDictionary<string, ConfigurationSelectionSetDefinition> DefaultDefinitions = new Dictionary<string, ConfigurationSelectionSetDefinition>
            {
                { "", new ConfigurationSelectionSetDefinition("", "", KnownColors.Black) },
            };

        /// <summary>
        /// Configuration lookups key this definition by its ID.
        /// </summary>
        object IConfigurationKey.ObjectConfigurationKey => ID;

        /// <summary>
        ///     The selection set definition that assumes the default
        /// </summary>
        [PublicAPI]
        public static IDictionary<string, ConfigurationSelectionSetDefinition> Default => DefaultDefinitions;

        /// <summary>
        ///     Converts the literal to parameters.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns></returns>
        public ConfigurationSelectionSetDefinition(string id, string label, RgbColor? color)
            : base(id, label, color)
        {
        }

        /// <summary>
        /// The tuple constructor lets the single parse result supply all three arguments to the
        /// public constructor.
        /// </summary>
        protected ConfigurationSelectionSetDefinition(string literal, StreamingContext streamingContext)
            : this(ToParameters(literal))
        {
        }

        private ConfigurationSelectionSetDefinition((string id, string label, RgbColor? color) parameters)
            : this(parameters.id, parameters.label, parameters.color)
        {
        }

        // set «id» «label» [with color «color»]
        private static (string id, string label, RgbColor? color) ToParameters(string literal)
        {
            var parameters = Token.Parse(literal);
            // Parse yields null when the literal does not match the grammar, which is reported as
            // a FormatException.
            if (parameters == null)
                throw new FormatException();
            return ((string)parameters["set"], (string)parameters["label"], RgbColor.FromString((string)parameters["color"]));
        }
        public string ToLiteralParameter()
        {
            var literal = "set " + EnquoteID(ID) + " " + ConfigurationItem.EnquoteIfNecessary(Label);
            // The color clause is written only when a color is set, so a definition without a
            // color round-trips without one.
            if (Color.HasValue)
                literal += " with color " + Color.Value.ToHexString(true);
            return literal;
        }
        public static string EnquoteID(string id)
        {
            // An id made only of name characters stays bare, such as abc, while "my set" is
            // wrapped in double quotes.
            if (!id.IsNullOrEmpty() && id.All(CacheQueryGrammar.IsNameChar))
                return id;
            return "\"" + id + "\"";
        }
    }
}
