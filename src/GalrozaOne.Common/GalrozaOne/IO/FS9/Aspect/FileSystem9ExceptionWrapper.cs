using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Values;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;

namespace GalrozaOne.IO.FS9.Aspect;

/// <summary>
/// Wraps <see cref="FileSystem9"/> common exceptions
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
[IncludePointcut(Scope = VisibilityScope.Family | VisibilityScope.Public | VisibilityScope.ProtectedInternal)]
public class FileSystem9ExceptionWrapper : Attribute, IMethodAdvice
{
    /// <summary>
    /// Advises the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <exception cref="FileSystem9CorruptionException"></exception>
    /// <exception cref="FileSystem9Exception">cannot be translated</exception>
    [DebuggerStepThrough]
    public virtual void Advise(MethodAdviceContext context)
    {
        Exception? exception;
        try
        {
            // Return here so the translation below only runs when the call threw.
            context.Proceed();
            return;
        }
        catch (System.Threading.ThreadInterruptedException)
        {
            // These exceptions pass through untranslated: thread interrupts, errors already in
            // this product's form, unimplemented members, and any exception tagged "Regular" in
            // its Data.
            throw;
        }
        catch (FileSystem9Exception)
        {
            throw;
        }
        catch (NotImplementedException)
        {
            throw;
        }
        catch (Exception e) when (e.Data.Contains("Regular"))
        {
            throw;
        }
        catch (Exception e)
        {
            exception = e;
        }
        // Called outside the catch so the translated exception is thrown from ordinary code,
        // wrapping the original as its inner exception.
        HandleException(exception, context);
    }

    private void HandleException(Exception? exception, MethodAdviceContext context)
    {
        // Taken from the call arguments; null when the method takes no entry path or none of its
        // AnyPath arguments resolves to one.
        var entryPath = GetEntryPath(context);
        if (exception is System.IO.DirectoryNotFoundException or System.IO.FileNotFoundException)
            throw new FileSystem9EntryNotFoundException("Path not found", entryPath, exception);
        // Mapping order matters: the specific type checks run before the broader IOException test,
        // so FileNotFoundException and DirectoryNotFoundException become not-found errors rather
        // than generic entry errors.
        if (exception is ArgumentOutOfRangeException)
            throw new FileSystem9DirectoryNotEmptyException("Directory not empty", entryPath, exception);
        if (exception is InvalidOperationException)
            throw new FileSystem9EntryAlreadyExistsException("Entry already exists", entryPath, exception);
        if (exception is CryptographicException or FormatException)
            throw new FileSystem9CorruptionException(null, entryPath, exception);
        if (IsConnection(exception))
            throw new FileSystem9ConnectionException(null, entryPath, exception);
        if (IsEntry(exception))
            throw new FileSystem9EntryException(null, entryPath, exception);
        if (IsAuthentication(exception))
            throw new FileSystem9SecurityException(null, entryPath, exception);
        Log9.WriteWarning($"Unhandled exception {exception}");
        throw new FileSystem9Exception(null, entryPath, exception, Event9.FilesystemFileError);
    }

    /// <summary>
    /// Gets the entry path.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>The entry path, or an empty one</returns>
    protected static EntryPath? GetEntryPath(MethodAdviceContext context)
    {
        // An EntryPath argument wins over an AnyPath; among AnyPath arguments the first one that
        // resolves to an entry path is used, and literal strings and Uris never resolve.
        return
            context.Arguments.OfType<EntryPath>().FirstOrDefault()
            ?? context.Arguments.OfType<AnyPath>().Select(ap => ap.EntryPath).FirstOrDefault(p => p != null);
    }

    /// <summary>
    /// Determines whether the specified exception relates to authentication problem
    /// </summary>
    /// <param name="e">The exception.</param>
    /// <returns>
    ///   <c>true</c> if the specified exception relates to authentication problem; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool IsAuthentication(Exception e)
    {
        return e is AuthenticationException or UnauthorizedAccessException or System.Security.SecurityException;
    }

    /// <summary>
    /// Determines whether the specified exception relates to connection problem
    /// </summary>
    /// <param name="e">The exception.</param>
    /// <returns>
    ///   <c>true</c> if the specified exception relates to connection problem; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool IsConnection(Exception e)
    {
        return e is System.Net.Sockets.SocketException or TimeoutException;
    }

    /// <summary>
    /// Determines whether the specified exception relates to file system entry
    /// </summary>
    /// <param name="e">The exception.</param>
    /// <returns>
    ///   <c>true</c> if the specified exception relates to file system entry; otherwise, <c>false</c>.
    /// </returns>
    protected virtual bool IsEntry(Exception e)
    {
        return e is System.IO.IOException;
    }
}
