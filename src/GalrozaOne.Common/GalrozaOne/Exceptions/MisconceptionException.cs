using System;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Exception indicating a misconception somewhere
    /// </summary>
    public partial class MisconceptionException : CommonException
    {
        public MisconceptionException(ExceptionCode code) : base(code, null)
        {
        }

        /// <summary>
        /// The message is the code text alone, so the code must be readable on its own.
        /// </summary>
        public override string Message => Code.Code;
    }
}
