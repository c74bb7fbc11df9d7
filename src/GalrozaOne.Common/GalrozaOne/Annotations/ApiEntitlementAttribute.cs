using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Names the entitlement required to call a method or an interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Interface)]
    public class ApiEntitlementAttribute : Attribute
    {
        /// <summary>
        /// Name is the required entitlement; Description stays null unless set.
        /// </summary>
        public ApiEntitlementAttribute(string pName)
        {
            Name = pName;
        }
        /// <summary>
        /// Gets or sets the entitlement name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the entitlement description.
        /// </summary>
        public string Description { get; set; }
    }
}
