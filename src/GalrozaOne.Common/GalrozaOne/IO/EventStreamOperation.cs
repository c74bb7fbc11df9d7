/*
 * Two-value enum naming either a Read or a Write operation.
 */
namespace GalrozaOne.IO;

public enum EventStreamOperation
{
    Read,
    Write,
}
