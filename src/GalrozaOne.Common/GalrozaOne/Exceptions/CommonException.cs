using System;
using System.Security.Permissions;
using GalrozaOne.Utility;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Common exception, with ExceptionCode provider
    /// </summary>
    public class CommonException : Exception, ICodeException
    {
        private ExceptionCode _code;

        /// <summary>
        /// A non-serializable inner exception is replaced by a HolderException that keeps its type,
        /// message and stack trace as data.
        /// </summary>
        public CommonException(ExceptionCode code, Exception innerException) : base("", IsSerializable(innerException) ? innerException : new HolderException((ExceptionCode)"", innerException))
        {
            Code = code;
        }

        /// <summary>
        /// Exception code
        /// </summary>
        public ExceptionCode Code
        {
            get => _code;
            set => _code = value;
        }

        /// <summary>
        /// Returns exception code; only works for CommonException
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <returns>
        /// if exception is a CommonException, provided code, otherwise an empty code
        /// </returns>
        public static ExceptionCode GetCode(Exception e)
        {
            if (e is CommonException commonException)
                return commonException.Code;
            // Any other exception yields a code built from an empty string, never null.
            return "";
        }

        /// <summary>
        /// Adds some data into exception dictionary
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void AddData(string key, object value)
        {
            Data[key] = value;
        }

        /// <summary>
        /// Tells whether exception is serializable
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        protected static bool IsSerializable(Exception exception)
        {
            // A null inner exception counts as serializable, so it is passed through unchanged.
            if (exception == null) return true;
            // Only the attribute declared on the exact type counts; inherited attributes are not
            // checked.
            return exception.GetType().GetCustomAttributes(typeof(SerializableAttribute), false).Length != 0;
        }
    }
}
