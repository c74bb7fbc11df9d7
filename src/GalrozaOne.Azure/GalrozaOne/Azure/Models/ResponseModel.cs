/*
 * Captures the "@odata.nextLink" value of a paged OData response, which addresses the next page of
 * results.
 */
namespace GalrozaOne.Azure.Models
{
    public class ResponseModel : MappedObject
    {
        private string _nextLink;

        [MappedProperty("@odata.nextLink")]
        public string NextLink
        {
            get { return _nextLink; }
            set { _nextLink = value; }
        }
    }
}
