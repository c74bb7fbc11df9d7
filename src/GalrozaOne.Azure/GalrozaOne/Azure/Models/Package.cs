/*
 * Holds a package's type string, mapped from the "type" key through MappedProperty.
 */
namespace GalrozaOne.Azure.Models
{
    public class Package : MappedObject
    {
        private string _packageType;

        [MappedProperty("type")]
        public string PackageType
        {
            get { return _packageType; }
            set { _packageType = value; }
        }
    }
}
