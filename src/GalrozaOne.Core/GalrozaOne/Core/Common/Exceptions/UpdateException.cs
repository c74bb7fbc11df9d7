/*
 * Defines a serializable core exception for failed updates that keeps the update file both as a
 * serialized property and as an entry in the exception data.
 */
using System;
using GalrozaOne.Exceptions;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Common.Exceptions
{
    [Serializable]
    public class UpdateException
        : CoreException
    {
        public UpdateException(ExceptionCode code, string updateFile, Exception innerException)
            : base(code, innerException)
        {
            UpdateFile = updateFile;
            AddData("Update file", updateFile);
        }

        [Serialize]
        public string UpdateFile { get; set; }
    }
}
