using System;
using GalrozaOne.Utility;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Holds another exception.
    /// Keeps information from this exception
    /// Cloning exception is risky; the stacktrace is close, but not exactly matching because of indexing
    /// </summary>
    public class HolderException : CommonException
    {
        private Type _originalType;
        private string _originalMessage;
        private string _originalStackTrace;

        /// <summary>
        /// Initializes a new instance of the <see cref="HolderException"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="exception">The exception.</param>
        public HolderException(ExceptionCode code, Exception exception) : base(code,
            exception.InnerException == null ? null : new HolderException(code, exception.InnerException))
        {
            OriginalType = exception.GetType();
            OriginalMessage = exception.Message;
            // The stack trace is captured as text now, since the held exception itself is not
            // kept.
            OriginalStackTrace = exception.StackTrace;
        }

        /// <summary>
        /// Original exception type
        /// </summary>
        public Type OriginalType
        {
            get => _originalType;
            set => _originalType = value;
        }

        /// <summary>
        /// Original exception message
        /// </summary>
        public string OriginalMessage
        {
            get => _originalMessage;
            set => _originalMessage = value;
        }

        /// <summary>
        /// Original exception stack trace
        /// </summary>
        public string OriginalStackTrace
        {
            get => _originalStackTrace;
            set => _originalStackTrace = value;
        }

        public override string Message
        {
            get
            {
                // A null type gives a message that starts with an empty line.
                string className = OriginalType == null ? null : OriginalType.ToString();
                return className + Environment.NewLine + OriginalMessage;
            }
        }

        public override string StackTrace
        {
            get
            {
                // Reports the held exception's trace, not where this holder was thrown.
                return OriginalStackTrace;
            }
        }
    }
}
