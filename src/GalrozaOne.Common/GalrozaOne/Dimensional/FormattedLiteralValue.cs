using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using GalrozaOne.Net.Utility;
using GalrozaOne.Utility;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Value that need to be formatted
    /// </summary>
    /// <seealso cref="GalrozaOne.Dimensional.AnyValue{System.String}" />
    [DataContract(Name = "FormattedLiteralValue")]
    public class FormattedLiteralValue : AnyValue<string>
    {
        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        [DataMember(Name = "Format")]
        public string Format { get; init; }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <value>
        /// The arguments.
        /// </value>
        [DataMember(Name = "Arguments")]
        public object?[] Arguments { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedLiteralValue" /> class.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="dimensions">The dimensions.</param>
        public FormattedLiteralValue(string format, object?[] arguments, IEnumerable<KeyValuePair<Dimension, int>>? dimensions = null)
            : base(dimensions, FormatArguments(format, arguments))
        {
            // Format and arguments are kept alongside the rendered Value, so the rendering can be
            // reproduced from them.
            Format = format;
            // The array is stored as passed in, not copied.
            Arguments = arguments;
        }

        /// <summary>
        /// Value is computed once here, in the base constructor call, so later changes to the
        /// arguments do not update it.
        /// </summary>
        private static string FormatArguments(string format, object?[] arguments)
            => string.Format(format, arguments.Select(FormatArgument).ToArray());

        /// <summary>
        /// Each argument is wrapped in U+FEFF marks so that rendered text can find the argument
        /// spans. Null, exceptions and IP addresses are first turned into display strings, then
        /// wrapped by the last case, which runs exactly once.
        /// </summary>
        private static object FormatArgument(object? argument)
            => argument switch
            {
                null => FormatArgument("(null)"),
                Exception exception => FormatArgument(exception.ToDisplayString(1)),
                IPAddress ipAddress => FormatArgument(ipAddress.ToDisplayString()),
                _ => $"\uFEFF{argument}\uFEFF"
            };
    }
}
