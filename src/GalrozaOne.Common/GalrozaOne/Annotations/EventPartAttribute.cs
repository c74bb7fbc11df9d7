using System;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Marks a static class that declares log events, so that its events are registered when the event registry is first used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class EventPartAttribute : Attribute
    {
    }
}
