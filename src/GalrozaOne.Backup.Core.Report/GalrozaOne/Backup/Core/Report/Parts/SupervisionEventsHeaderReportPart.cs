/*
 * Totals supervision events by priority across every supervised item and exposes each total as
 * named parameters for the report header, together with flags for one, several or any.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Core.Report.Parts
{
    public class SupervisionEventsHeaderReportPart : ReportPart
    {
        public SupervisionEventsHeaderReportPart()
        {
        }

        readonly IEnumerable<ReportPartRequirement> _requirements =
            new[]
            {
                // SupervisionEvents
                new ReportPartRequirement(ReportPartRequirementType.SupervisionEvents),
                new ReportPartRequirement(ReportPartRequirementType.AccountAndDescendants),
            };

        public override IEnumerable<ReportPartRequirement> Requirements => _requirements;

        protected override void PrepareData(ReportData data, IDictionary<string, object?> namedParameters, ReportErrors reportErrors, double percent, CultureInfo cultureInfo)
        {
            var critical = data.SupervisionEvents.Sum(e => e.Events.Count(e => e.Priority == PriorityLevel.Critical));
            var major = data.SupervisionEvents.Sum(e => e.Events.Count(e => e.Priority == PriorityLevel.Major));
            var minor = data.SupervisionEvents.Sum(e => e.Events.Count(e => e.Priority == PriorityLevel.Minor));
            // Unlike the others, this counts groups, not events: a group counts once when every
            // event in it has priority None, and a group with no events counts as well.
            var none = data.SupervisionEvents.Sum(e => e.Events.All(e => e.Priority == PriorityLevel.None) ? 1 : 0);
            AddPriority(namedParameters, nameof(critical), critical);
            AddPriority(namedParameters, nameof(major), major);
            AddPriority(namedParameters, nameof(minor), minor);
            AddPriority(namedParameters, nameof(none), none);
        }

        /// <summary>
        /// Besides the name plus "Count" total, three flags are set. For a count of 3, the singular
        /// has-flag is false, while the plural flag (trailing s) and the hasAny flag are true. For
        /// a count of 1, only the singular and hasAny flags are true, and zero sets all three to
        /// false.
        /// </summary>
        static void AddPriority(IDictionary<string, object?> namedParameters, string name, int count)
        {
            namedParameters[name + "Count"] = count;
            var pascal = name.ToPascal();
            namedParameters["has" + pascal] = count == 1;
            namedParameters["has" + pascal + "s"] = count > 1;
            namedParameters["hasAny" + pascal] = count > 0;
        }
    }
}
