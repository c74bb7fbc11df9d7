/*
 * Wraps the HTTP content body of a drive item.
 */
using System.Net.Http;

namespace GalrozaOne.AzureFileSystem.Models
{
    public class DriveItemContent
    {

        public HttpContent Content { get; set; }

    }
}
