using System;
using GalrozaOne.Exceptions;

namespace GalrozaOne.Dbm;

/// <summary>
/// Thrown when a database file holds data that can not be read back (the code tells where it was found).
/// </summary>
public class DbmCorruptionException : CommonException
{
    public DbmCorruptionException(ExceptionCode code, Exception? innerException = null)
        : base(code, innerException!)
    {
    }

    public DbmCorruptionException(string code, Exception? innerException = null)
        : this((ExceptionCode)code, innerException)
    {
    }
}
