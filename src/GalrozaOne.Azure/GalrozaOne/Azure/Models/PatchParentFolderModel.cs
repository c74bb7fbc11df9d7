/*
 * Forms a JSON body pairing a parentReference object with a name. With default Newtonsoft
 * settings, an unset property is written as null instead of being omitted.
 */
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    public class PatchParentFolderModel
    {
        private ParentReference _parentReference;
        private string _name;

        [JsonProperty("parentReference")]
        public ParentReference ParentReference
        {
            get { return _parentReference; }
            set { _parentReference = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
