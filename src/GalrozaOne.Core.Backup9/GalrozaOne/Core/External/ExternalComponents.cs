/*
 * Plain holders, filled by their constructors, for a string array and a single error string.
 */
using JetBrains.Annotations;

namespace GalrozaOne.Core.External
{
    [UsedImplicitly]
    public class ExternalComponents
    {
        public string[] Components { get; set; }

        public ExternalComponents(string[] components)
        {
            // The array reference is stored as given, not copied; null is accepted.
            Components = components;
        }
    }

    [UsedImplicitly]
    public class ExternalError
    {
        public string Error { get; set; }

        public ExternalError(string error)
        {
            Error = error;
        }
    }
}
