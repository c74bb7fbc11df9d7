using System;
using GalrozaOne.Exceptions;

namespace GalrozaOne.Core
{
    /// <summary>
    /// An error of the backup core, with its code.
    /// </summary>
    [Serializable]
    public class CoreException : CommonException
    {
        public CoreException(ExceptionCode code, Exception innerException) : base(code, innerException)
        {
        }
    }
}
