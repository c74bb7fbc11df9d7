/*
 * Translates a RequestedAccountRelation flag set into an AccountRelation flag set, starting from
 * None and OR-ing in one flag for each requested flag present.
 */
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Security
{
    public static class RequestedAccountRelationExtensions
    {
        public static AccountRelation ToAccountRelation(this RequestedAccountRelation accountRelation)
        {
            var relation = AccountRelation.None;
            if (accountRelation.HasAny(RequestedAccountRelation.Self))
                relation |= AccountRelation.Self;
            // Requested Descendants sets Ancestor, and requested Ancestors sets Descendant, so the
            // direction is swapped.
            if (accountRelation.HasAny(RequestedAccountRelation.Descendants))
                relation |= AccountRelation.Ancestor;
            if (accountRelation.HasAny(RequestedAccountRelation.Ancestors))
                relation |= AccountRelation.Descendant;
            return relation;
        }
    }
}
