/*
 * Identifies a parent item by its id and the driveId that holds it, under those JSON keys;
 * PatchParentFolderModel embeds it as parentReference.
 */
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    public class ParentReference
    {
        private string _id;
        private string _driveId;

        [JsonProperty("id")]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [JsonProperty("driveId")]
        public string DriveId
        {
            get { return _driveId; }
            set { _driveId = value; }
        }
    }
}
