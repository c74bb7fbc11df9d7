using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Marks a web method that is left out of the API documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HideFromDocumentationAttribute : Attribute
    {
    }
}
