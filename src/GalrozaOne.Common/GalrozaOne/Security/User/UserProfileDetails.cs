/*
 * Adds the paths of the user's Documents, Desktop and Pictures folders to a profile summary, which
 * is handed to the base constructor; the paths are fixed after construction.
 */
using System.Diagnostics;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Security.User;

[DebuggerDisplay("UserProfileDetails {Name}")]
public class UserProfileDetails : UserProfileSummary
{
    public UserProfileDetails(UserProfileSummary summary, EntryPath documents, EntryPath desktop, EntryPath pictures) : base(summary)
    {
        Documents = documents;
        Desktop = desktop;
        Pictures = pictures;
    }

    public EntryPath Documents { get; }
    public EntryPath Desktop { get; }
    public EntryPath Pictures { get; }
}
