/*
 * Looks up groups through Graph by loading the whole "groups" collection once, on first request,
 * and caching it, so each name lookup scans that in-memory list.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.Services
{
    /// <summary>
    /// Group service that relies on Graph
    /// </summary>
    public class GroupGraphService : GraphService, IGroupService
    {
        private IReadOnlyCollection<Models.Group>? _allGroups;
        public IEnumerable<Models.Group> GetAllGroups()
        {
            // The cached list is reused for the instance's lifetime, so later calls never reload
            // it.
            return _allGroups ??= LoadAllGroups();
        }

        private IReadOnlyCollection<Models.Group> LoadAllGroups()
        {
            return QueryValues<Models.Group>("groups").Read();
        }

        public Models.Group? GetGroupByName(string name)
        {
            // Matches EntryName exactly and case-sensitively, returns the first of any duplicates,
            // and returns null when no group matches.
            return GetAllGroups().FirstOrDefault(o => o.EntryName == name);
        }
    }
}
