/*
 * Classifies exceptions for an HTTP-backed file system: HTTP transport failures count as
 * connection errors and HTTP protocol failures as entry errors, each after the base checks;
 * authentication is left to the base rules.
 */
using GalrozaOne.Http.Exceptions;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.IO.FS9.Aspect;

/// <summary>
/// File system 9 exceptions for HTTP specifics
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
[IncludePointcut(Scope = VisibilityScope.PublicMember)]
public class HttpFileSystem9ExceptionWrapper : FileSystem9ExceptionWrapper
{
    /// <inheritdoc />
    protected override bool IsConnection(Exception e)
    {
        // The base classification wins first, so non-HTTP connection errors are still recognised.
        if (base.IsConnection(e))
            return true;
        return e is HttpTransportException;
    }

    /// <inheritdoc />
    protected override bool IsEntry(Exception e)
    {
        if (base.IsEntry(e))
            return true;
        return e is GalrozaOne.Http.Exceptions.HttpProtocolException;
    }

    /// <inheritdoc />
    protected override bool IsAuthentication(Exception e)
    {
        // No HTTP-specific type is added for authentication.
        return base.IsAuthentication(e);
    }
}
