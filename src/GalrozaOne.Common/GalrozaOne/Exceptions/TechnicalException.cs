using System;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Exception caused by a technical failure (connection, I/O…), as opposed to a misconception.
    /// </summary>
    public class TechnicalException : CommonException
    {
        public TechnicalException(ExceptionCode code, Exception? innerException) : base(code, innerException)
        {
        }
    }
}
