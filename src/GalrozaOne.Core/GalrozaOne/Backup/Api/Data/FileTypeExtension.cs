/*
 * Treats every FileType except File, AuthenticationError and UnexpectedError as a container.
 */
namespace GalrozaOne.Backup.Api.Data;

public static class FileTypeExtension
{
    public static bool IsContainer(this FileType fileType) => fileType != FileType.AuthenticationError && fileType != FileType.File && fileType != FileType.UnexpectedError;
}
