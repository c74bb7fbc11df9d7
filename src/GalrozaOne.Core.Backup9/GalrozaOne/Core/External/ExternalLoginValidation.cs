/*
 * Carries one boolean saying whether a login check passed.
 */
namespace GalrozaOne.Core.External
{
    public class ExternalLoginValidation
    {
        public bool Valid { get; set; }

        public ExternalLoginValidation(bool valid)
        {
            Valid = valid;
        }
    }
}
