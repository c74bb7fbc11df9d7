/*
 * Orders supervision events for sorting: nulls first, then higher Priority first, then more
 * Entries first, then by culture-aware comparison of their descriptions.
 */
using System.Collections.Generic;
using System.Globalization;
using GalrozaOne.Threading;

namespace GalrozaOne.Core.Objects.Supervision
{
    public class SupervisionEventComparer:IComparer<SupervisionEvent>
    {
        private readonly CultureInfo _culture;

        public SupervisionEventComparer(CultureInfo culture)
        {
            // A null culture falls back to Fiber.CurrentCulture, fixed once at construction.
            _culture = culture ?? Fiber.CurrentCulture;
        }

        public int Compare(SupervisionEvent x, SupervisionEvent y)
        {
            if (x is null)
            {
                if (y is not null)
                    return -1;
                return 0;
            }
            if (y is null)
                return 1;
            if(x.Priority!=y.Priority)
            {
                if(x.Priority <y.Priority)
                    return 1;
                return -1;
            }
            // Missing Entries count as -1, so an event without entries sorts after one with zero.
            var xDocCount = x.Entries ?? -1;
            var yDocCount = y.Entries ?? -1;
            if(xDocCount!=yDocCount)
            {
                if( xDocCount< yDocCount)
                    return 1;
                return -1;
            }
            var xd = x.GetDescription(true, _culture);
            var yd = y.GetDescription(true, _culture);
            // Descriptions break remaining ties; StringSort keeps hyphens and apostrophes
            // significant.
            return string.Compare(xd, yd, _culture, CompareOptions.StringSort);
        }
    }
}
