namespace GalrozaOne.Utility
{
    using System.Diagnostics;
    using GalrozaOne.Exceptions;
    using System.Linq;
    using System.Collections;
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    /// <summary>
    ///     Extension methods for exceptions
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        ///     Stack frames skipped by <see cref="ToDisplayString"/> when called through ExceptionObfuscation.ToObfuscatedString:
        ///     ToDisplayString itself and ToObfuscatedString, so the trace starts at the caller
        /// </summary>
        public const int ObfuscatedBacktrace = 2;

        /// <summary>
        ///     Preserves exception stack trace
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static Exception PreserveStackTrace(this Exception exception)
        {
            // The current trace is saved under ".stack" first, so AppendStackTrace can print it
            // even after the exception is thrown again and its live trace is reset.
            exception.Data[".stack"] = exception.GetStackTrace("");
            var preserveStackTrace = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                // Some runtimes may not expose or allow this method; the saved ".stack" entry
                // still keeps the trace in that case.
                preserveStackTrace.Invoke(exception, EmptyArray<object>.Value);
            }
            catch (MethodAccessException)
            {
                // just ignore (has no way to check trust level statically)
            }
            return exception;
        }

        /// <summary>
        ///     Re-throws the exception with preserved trace (so it can be caught later, otherwise trace stack becomes lost)
        /// </summary>
        /// <param name="ex">The exception.</param>
        [System.Diagnostics.CodeAnalysis.DoesNotReturn]
        public static void Rethrow(this Exception ex)
        {
            // ExceptionDispatchInfo keeps the original trace and appends the rethrow site, unlike
            // "throw ex" which resets it.
            ExceptionDispatchInfo.Capture(ex).Throw();
        }


        /// <summary>
        ///     Gets all inner exceptions, including those within <see cref="AggregateException"/>
        /// </summary>
        /// <param name="exception">The main exception.</param>
        public static IEnumerable<Exception> GetAllInnerExceptions(this Exception exception)
        {
            if (exception == null)
                return Array.Empty<Exception>();
            // Depth-first and pre-order: the exception itself comes first, then each inner branch
            // in full before the next sibling.
            return Enumerable.Repeat(exception, 1)
                .Concat(exception.GetInnerExceptions()
                .SelectMany(ie => ie.GetAllInnerExceptions()));
        }

        /// <summary>
        ///     Gets inner exceptions, including those present in an <see cref="AggregateException"/>.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>exception.InnerExceptions if possible or just exception otherwise</returns>
        public static IEnumerable<Exception> GetInnerExceptions(this Exception exception)
        {
            if (exception is AggregateException ae)
                return ae.InnerExceptions;
            return exception.InnerException?.ToSingleton()
                ?? Array.Empty<Exception>();
        }

        /// <summary>
        ///     Gets either the single inner exception or the exception itself if there are more inner exceptions
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns></returns>
        public static Exception GetInnerException(this Exception exception)
        {
            // Only an AggregateException with exactly one inner is unwrapped; zero or several
            // inners return the aggregate itself.
            if (exception is AggregateException ae && ae.InnerExceptions?.Count == 1)
                return ae.InnerExceptions[0];
            return exception;
        }

        /// <summary>
        ///     Gets an exception display string (for writing in logs)
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static string ToDisplayString(this Exception exception, int skipStackFrames = 1)
        {
            var s = new StringBuilder();
            exception.BuildDisplayString(0, s);
            // The frames skipped by default are this method's own frame, so the trace starts at
            // the caller.
            var stackTrace = new StackTrace(skipStackFrames);
            s.AppendLine("--- Stack trace to exception -----------------------------");
            StackTraceExtensions.AppendFrames(stackTrace, s, "| ");
            return s.ToString();
        }

        private static void BuildDisplayString(this Exception a, int level, StringBuilder s)
        {
            // Each nesting level adds one "| " prefix, so level 2 gives "| | " and its inner
            // separator "| | |-".
            var level2 = StringExtensions.Repeat("| ", level);
            a.BuildDisplayString(s, level2);

            var level4 = level2 + "|-";

            // exception AggregateException
            if (a is AggregateException ae)
            {
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 0; i<ae.InnerExceptions.Count; i++)
                {
                    var innerException = ae.InnerExceptions[i];
                    s.AppendLine($"{level4}--- Inner exception #{i} below -----------------------------------------");
                    innerException.BuildDisplayString(level+1, s);
                }
            }
            else if (a.InnerException != null)
            {
                s.AppendLine($"{level4}--- Inner exception below -----------------------------------------");
                a.InnerException.BuildDisplayString(level+1, s);
            }
        }

        /// <summary>
        ///     Displays the exception, without inner exceptions
        /// </summary>
        public static string ToDisplayStringSingle(this Exception exception)
        {
            var sb = new StringBuilder();
            exception.BuildDisplayString(sb, "");
            return sb.ToString();
        }

        private static void BuildDisplayString(this Exception a, StringBuilder s, string level)
        {
            s.Append(level);
            s.Append(a.GetType().Name);
            var code = a.GetCode();
            if (code != null)
                s.AppendFormat("({0})", code);
            // An AggregateException message only repeats its inners' messages, which are printed
            // below it anyway.
            if (!(a is AggregateException) && !a.Message.IsNullOrEmpty())
                s.Append(": ").Append(a.Message);
            s.AppendLine();
            var eol = Environment.NewLine;
            if (a.Data.Count > 0)
            {
                s.AppendLine(level + ">>> Data");
                foreach (DictionaryEntry data in a.Data)
                {
                    // Keys starting with "." are internal, such as the saved ".stack", and are not
                    // shown as data.
                    if (data.Key.ToString()?.StartsWith(".") ?? false)
                        continue;
                    s.AppendFormat("{3}{0}={1}{2}", data.Key, data.Value, eol, level);
                }
            }
            s.AppendLine(level + ">>> Stack");
            a.AppendStackTrace(s, level);
        }

        /// <summary>
        ///     Gets stack trace
        /// </summary>
        private static string GetStackTrace(this Exception a, string level)
        {
            var s = new StringBuilder();
            a.AppendStackTrace(s, level);
            return s.ToString();
        }

        private static void AppendStackTrace(this Exception a, StringBuilder s, string level)
        {
            // A trace saved by PreserveStackTrace wins over the live one; each of its lines gets
            // the level prefix and blank lines are dropped.
            var preserved = a.Data[".stack"] as string;
            if (preserved != null)
                s.Append(string.Join(Environment.NewLine, preserved.Split(new [] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(l => level + l)));
            else
                a.BuildDisplayStringInternal(s, level);
        }

        // ReSharper disable once InconsistentNaming
        /// <summary>
        ///     Builds display string, but directly from the exception
        /// </summary>
        private static void BuildDisplayStringInternal(this Exception a, StringBuilder s, string level)
        {
            var stackTrace = new StackTrace(a, true);
            StackTraceExtensions.AppendFrames(stackTrace, s, level);
        }

        /// <summary>
        ///     Tries to get exception code. When not defined, returns <c>null</c>
        /// </summary>
        public static string GetCode(this Exception exception)
        {
            if (exception is ICodeException ce)
                return ce.Code.Code;
            return null;
        }

        /// <summary>
        ///     Tries to get exception code. When not defined, returns <c>null</c>
        /// </summary>
        public static ExceptionCode GetExceptionCode(this Exception exception)
        {
            if (exception is ICodeException ce)
                return ce.Code;
            return null;
        }

        /// <summary>
        ///     Simple chainable <see cref="IDictionary.Add(object, object)"/> 
        /// </summary>
        public static TException WithData<TException>(this TException exception, string key, object value)
             where TException : Exception
        {
            exception.Data[key] = value;
            return exception;
        }

        /// <summary>
        ///     Gets the full exception message, with all messages of all AggregateExceptions and Inner
        ///     Beware that the message of the parent will usually only contain informations already present in childs
        /// </summary>
        public static string GetFullMessage(this Exception exception)
        {
            var messages = new List<string>();
            exception.BuildFullMessage(messages);
            return string.Join(Environment.NewLine, messages);
        }

        private static void BuildFullMessage(this Exception a, List<string> messages)
        {
            if (a == null)
                return;
            // Aggregate and TargetInvocationException messages are wrappers, so only the messages
            // of their inners are kept.
            if (!(a is AggregateException) && !(a is TargetInvocationException) && !a.Message.IsNullOrEmpty())
                messages.Add(a.Message);

            if (a is AggregateException ae)
                foreach (var ie in ae.InnerExceptions)
                    ie.BuildFullMessage(messages);
            else
                a.InnerException.BuildFullMessage(messages);
        }
    }
}
