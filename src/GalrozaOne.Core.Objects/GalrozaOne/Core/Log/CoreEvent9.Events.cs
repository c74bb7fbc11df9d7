using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;

namespace GalrozaOne.Core.Log
{
    public static partial class CoreEvent9
    {
        /// <summary>
        /// The branch of the core events under the root of all events.
        /// </summary>
        private const int CoreBranchID = 9;

        /// <summary>
        /// Creates the core events. Their tree follows their names: an event's parent is the event declared before it
        /// whose name is the longest start of its own name (TransferAssessmentStartBackup is a child of
        /// TransferAssessmentStart), and each child is numbered after its elder siblings, in the order of declaration.
        /// The first declared event (Root) is the core branch; events whose names start with no other event's name are its
        /// children. The friendly name of an event is the part of its name that its parent's name doesn't hold.
        /// A sub-event of a dynamic event is the member of the parent's sub-event enum that its name ends with: it is
        /// numbered and named by that member, as the parent's Get and RawSubEvent look it up. The assessment of a
        /// transfer is of the Information kind and its entries of the Details kind, the kinds the reports load them by;
        /// the other events take their parent's. Levels are taken so as well, but for errors, failures and hot entries
        /// (below). Every event is registered, so that it is found by its ID.
        /// </summary>
        static CoreEvent9()
        {
            var declared = new Dictionary<string, Log9Event>();
            var childrenCount = new Dictionary<Log9Event, int>();
            Log9Event? branch = null;
            var fields = typeof(CoreEvent9).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsInitOnly && typeof(Log9EventDescriptor).IsAssignableFrom(f.FieldType))
                .OrderBy(f => f.MetadataToken);
            foreach (var field in fields)
            {
                var parentName = declared.Keys.Where(n => field.Name.Length > n.Length && field.Name.StartsWith(n))
                    .OrderByDescending(n => n.Length).FirstOrDefault();
                // the first event (Root) is the core branch; an event whose name starts with no other one hangs under it
                var isBranch = branch == null;
                Log9Event parent = isBranch ? VoidLog9EventDescriptor.Root
                    : parentName == null ? branch! : declared[parentName];
                var namePart = field.Name.Substring(parentName?.Length ?? 0);
                var friendlyName = GetFriendlyName(namePart);
                var subEventIDs = parent.GetType().GenericTypeArguments;
                var subEventID = subEventIDs.Length > 1 ? subEventIDs[1].GetField(namePart, BindingFlags.Public | BindingFlags.Static) : null;
                int id;
                if (isBranch)
                    id = CoreBranchID;
                else if (subEventID != null)
                {
                    id = global::System.Convert.ToInt32(subEventID.GetValue(null));
                    friendlyName = subEventID.GetCustomAttribute<DescriptionAttribute>()?.Description ?? friendlyName;
                }
                else
                    childrenCount[parent] = id = childrenCount.GetValueOrDefault(parent) + 1;
                Log9Kind? kind = field.Name switch
                {
                    nameof(TransferAssessment) => Log9Kind.Information,
                    nameof(TransferEntry) => Log9Kind.Details,
                    _ => null
                };
                // an event named an error or a failure is of the Error level; a hot (Open) one, which its descriptions link to
                // the warnings about hot backup, of the Warning level unless its parent's is higher; the others take their parent's
                Log9Level? level = namePart.EndsWith("Error") || namePart.EndsWith("Failure") ? Log9Level.Error
                    : namePart == "Open" && ((Log9EventDescriptor)parent).Level < Log9Level.Warning ? Log9Level.Warning : null;
                var descriptor = (Log9Event)global::System.Activator.CreateInstance(field.FieldType, parent, id, friendlyName, null, level, kind)!;
                field.SetValue(null, EventRegistry.Add(descriptor));
                declared[field.Name] = descriptor;
                branch ??= descriptor;
            }
            RegisterEventDescriptions();
            RegisterFrenchDescriptions();
        }

        /// <summary>
        /// Registers the core events, which only an event class may do.
        /// </summary>
        private sealed class EventRegistry : Log9Event
        {
            public static Log9Event Add(Log9Event log9Event) => Register(log9Event);
        }

        private static string GetFriendlyName(string namePart)
            => Regex.Replace(namePart, "(?<=[a-z0-9])(?=[A-Z])", " ").ToLowerInvariant();
    }
}
