using System;
using GalrozaOne.IO.FS9.Aspect;

namespace GalrozaOne.Core.Remoting.CoreApi;

/// <summary>
/// Wraps the exceptions of a core API's public methods: the file and directory errors of the entries they are
/// called on reach the API's callers as <see cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9Exception"/>s, the others
/// as they were thrown
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
public class CoreApiExceptionWrapperAttribute : FileSystem9ExceptionWrapper
{
}
