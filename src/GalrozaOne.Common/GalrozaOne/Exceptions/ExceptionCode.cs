using System;
using GalrozaOne.Utility;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Exception code
    /// </summary>
#if !NETCF
    [Serializable]
#endif
    [System.Diagnostics.DebuggerDisplay("{Code}")]
    public class ExceptionCode
    {
        private readonly string _code;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionCode"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        public ExceptionCode(string code)
        {
            _code = code;
        }

        public string Code => _code;

        public static implicit operator ExceptionCode(string code) => new(code);
        public override bool Equals(object? obj)
        {
            if (obj is not ExceptionCode code)
                return false;
            return Code == code.Code;
        }

        public override int GetHashCode() => Code.GetSafeHashCode();
    }
}
