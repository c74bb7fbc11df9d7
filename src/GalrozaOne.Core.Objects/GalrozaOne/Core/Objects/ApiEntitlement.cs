/*
 * A described API entitlement, with a flag saying whether authentication is required.
 */
namespace GalrozaOne.Core.Objects
{
    public class ApiEntitlement
    {
        public string Name { get; init; }
        public string Description { get; init; }
        public bool RequiresAuthentication { get; init; }
    }
}
