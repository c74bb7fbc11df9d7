/*
 * Converts between method calls and dashed command-line text. Names are split at uppercase letters
 * and joined with dashes. GetString turns a lambda that calls a method into --name=value options,
 * leaving out arguments that match their defaults. Invoke goes the other way: it starts each
 * argument at its default, applies the options by dashed name, and calls the method by reflection.
 * Value text is produced and read through MultiConverter.DefaultSingleLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GalrozaOne.Annotations;
using GalrozaOne.Convert;
using GalrozaOne.Utility;
namespace GalrozaOne.CommandLine
{
    public static class LiteralParameters
    {
        public const string ParameterPrefix = "--";

        /// <summary>
        /// Splits before each uppercase letter and lowercases the pieces. The loop runs one index
        /// past the end to flush the last piece. For example, MaxItemCount gives max, item, count;
        /// IOPort gives i, o, port; an empty name gives an empty array.
        /// </summary>
        public static string[] GetParameterNameParts(string originalCasedName)
        {
            var parts = new List<string>();

            int prev = 0;
            for (var idx = 0; idx <= originalCasedName.Length; idx++)
            {
                if (idx < originalCasedName.Length && !char.IsUpper(originalCasedName[idx]))
                    continue;

                var part = originalCasedName.Substring(prev, idx - prev);
                if (part.Length > 0)
                    parts.Add(part.ToLower());
                prev = idx;
            }

            return parts.ToArray();
        }

        public static string GetRawParameterName(string originalCasedName)
        {
            var parts = GetParameterNameParts(originalCasedName);
            return string.Join("-", parts);
        }

        /// <summary>
        /// A MessageParameterAttribute name, when present, replaces the reflected parameter name.
        /// </summary>
        public static string GetRawParameterName(ParameterInfo parameterInfo)
        {
            var messageParameter = parameterInfo.GetCustomAttribute<MessageParameterAttribute>();
            if (messageParameter != null)
                return GetRawParameterName(messageParameter.Name);

            return GetRawParameterName(parameterInfo.Name);
        }

        public static string GetParameter(ParameterInfo parameterInfo, object parameterValue)
        {
            var defaultValue = GetDefaultValue(parameterInfo);
            // The comparison is by reference, so for example a null argument for a parameter whose
            // default is null produces no option.
            if (parameterValue == defaultValue)
                return null;
            // RawDefaultValue is DBNull.Value when the parameter declares no default, so a null
            // argument for such a parameter is also left out.
            if (defaultValue == DBNull.Value && parameterValue == null)
                return null;

            var rawParameterName = GetRawParameterName(parameterInfo);

            // Booleans become a bare flag or its no- form, e.g. verbose set to false gives
            // --no-verbose.
            if (parameterInfo.ParameterType == typeof(bool))
            {
                if (!(bool)parameterValue)
                    return "--no-" + rawParameterName;
                return ParameterPrefix + rawParameterName;
            }

            var raw = parameterValue.ToString(null, MultiConverter.DefaultSingleLine);
            // Values containing whitespace or a double quote are wrapped in double quotes, e.g. a
            // b becomes "a b".
            if (raw.Any(p => char.IsWhiteSpace(p) || p == '"'))
                raw = "\"" + raw + "\"";
            return ParameterPrefix + rawParameterName + "=" + raw;
        }

        public static object GetDefaultValue(this ParameterInfo parameterInfo)
        {
            // A DefaultValueAttribute takes precedence over the default declared in the signature.
            var defaultParameter = parameterInfo.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>();
            if (defaultParameter != null)
                return defaultParameter.Value;
            return parameterInfo.RawDefaultValue;
        }

        public static string GetString(Expression<Action> action)
        {
            return GetString((LambdaExpression)action);
        }

        // ReSharper disable UnusedMember.Global
        public static string GetString<TInstance>(Expression<Action<TInstance>> action)
        // ReSharper restore UnusedMember.Global
        {
            return GetString((LambdaExpression) action);
        }

        private static string GetString(LambdaExpression action)
        {
            // The lambda body must be a single method call, or this cast throws. Each argument
            // expression is evaluated and paired with the parameter at the same index; for
            // example, Run(true) on a parameter verbose whose default is false yields --verbose.
            var methodCall = (MethodCallExpression)action.Body;
            var argumentList = methodCall.Arguments;
            var methodInfo = methodCall.Method;
            var parameters = methodInfo.GetParameters();
            var parameterStrings = new List<string>();
            for (var parameterIndex = 0; parameterIndex < argumentList.Count; parameterIndex++)
            {
                var methodArgument = argumentList[parameterIndex];
                var value = methodArgument.Evaluate();
                var parameterString = GetParameter(parameters[parameterIndex], value);
                if (parameterString != null)
                    parameterStrings.Add(parameterString);
            }
            return string.Join(" ", parameterStrings);
        }

        public static object Invoke(object instance, MethodInfo methodInfo, string literalParameters)
        {
            var parameters = literalParameters.ParseArguments().ToArray();
            return Invoke(instance, methodInfo, parameters);
        }

        public static object Invoke(object instance, MethodInfo methodInfo, string[] literalParameters)
        {
            var methodParameters = methodInfo.GetParameters();
            var values = new object[methodParameters.Length];
            var methodParameterIndexes = new Dictionary<string, int>();

            // Every slot starts at its default, which is DBNull.Value for parameters without one.
            // The dictionary maps each dashed name to its slot.
            for (int i = 0; i < methodParameters.Length; i++)
            {
                var methodParameter = methodParameters[i];
                var methodParameterName = GetRawParameterName(methodParameter);
                methodParameterIndexes[methodParameterName] = i;
                values[i] = GetDefaultValue(methodParameter);
            }

            // Later literals overwrite earlier ones for the same name. Unknown names and
            // unconvertible values are ignored.
            foreach (var literalParameter in literalParameters)
                AddParameter(literalParameter, methodParameterIndexes, methodParameters, values);
            
            return methodInfo.Invoke(instance, values);
        }

        private static void AddParameter(string literalParameter, Dictionary<string, int> methodParameterIndexes, ParameterInfo[] methodParameters, object[] parameterValues)
        {
            var valueSeparatorIndex = literalParameter.IndexOf('=');
            string parameterName;
            string parameterValue;
            // A position greater than 0 is required, so a literal that starts with = is taken
            // whole as a name.
            if (valueSeparatorIndex > 0)
            {
                parameterName = literalParameter.Substring(0, valueSeparatorIndex);
                parameterValue = literalParameter.Substring(valueSeparatorIndex + 1).TrimQuotes();
            }
            else
            {
                parameterName = literalParameter;
                parameterValue = null;
            }

            // Lowercasing lets --Max-Count match max-count. Values keep their case.
            parameterName = parameterName.TrimStartOnce(ParameterPrefix, StringComparison.Ordinal).ToLower();
            // Only the valueless no- form negates: --no-verbose becomes verbose=False, while
            // --no-cache=1 looks up a parameter named no-cache.
            if (parameterName.StartsWith("no-") && parameterValue == null)
            {
                parameterName = parameterName[3..];
                parameterValue = bool.FalseString;
            }

            if (!methodParameterIndexes.TryGetValue(parameterName, out var methodParameterIndex))
                return;

            var methodParameter = methodParameters[methodParameterIndex];

            // booleans only require to exist
            if (methodParameter.ParameterType == typeof(bool) && parameterValue == null)
            {
                parameterValues[methodParameterIndex] = true;
                return;
            }

            // non-boolean must have a value
            try
            {
                // Only FormatException is caught, so the slot keeps its default on bad text. Other
                // conversion exceptions propagate to the caller of Invoke.
                parameterValues[methodParameterIndex] = parameterValue.FromString(methodParameter.ParameterType, MultiConverter.DefaultSingleLine);
            }
            catch (FormatException)
            {
                // in that case, simply ignore parameter
            }
        }
    }
}
