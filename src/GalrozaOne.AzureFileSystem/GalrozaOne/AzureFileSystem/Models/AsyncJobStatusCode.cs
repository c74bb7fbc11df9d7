/*
 * Enumerates the states an asynchronous job can report, with undefined as the default zero value.
 */
namespace GalrozaOne.AzureFileSystem.Models
{
    public enum AsyncJobStatusCode
    {
        undefined,
        notStarted,
        inProgress,
        completed,
        updating,
        failed,
        deletePending,
        deleteFailed,
        running,
        waiting
    }
}
