/*
 * Orders supervision events for sorting: nulls first, then higher priority, then more entries,
 * then by description text compared under one culture.
 */
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Threading;
using System.Collections.Generic;
using System.Globalization;

namespace GalrozaOne.Core.Supervision
{
    /// <summary>
    /// Implements <see cref="IComparer{SupervisionEvent}"/> to sort events as required,
    /// </summary>
    public class SupervisionEventComparer : IComparer<SupervisionEvent>
    {
        private readonly CultureInfo culture;

        public SupervisionEventComparer(CultureInfo culture)
        {
            // A null culture falls back to the fiber's current culture, which is read once here
            // and reused for every comparison.
            this.culture = culture ?? Fiber.CurrentCulture;
        }

        public int Compare(SupervisionEvent x, SupervisionEvent y)
        {
            if (x is null)
                return y is null ? 0 : -1;
            if (y is null)
                return 1;
            if (x.Priority != y.Priority)
                return x.Priority > y.Priority ? -1 : 1;
            // A missing entry count becomes -1, so such events sort after any event with zero or
            // more entries.
            var xCount = x.Entries ?? -1;
            var yCount = y.Entries ?? -1;
            if (xCount != yCount)
                return xCount > yCount ? -1 : 1;
            var xDescr = x.GetDescription(true, culture);
            var yDescr = y.GetDescription(true, culture);
            // StringSort places hyphens, apostrophes and other symbols before letters and digits
            // instead of giving them little weight.
            return string.Compare(xDescr, yDescr, culture, CompareOptions.StringSort);
        }
    }
}
