/*
 * Stream contract asking whether content changed, given a fragment size and an optional
 * change-tracking ID.
 */
namespace GalrozaOne.IO.FS9;

public interface IChangeBlockStream
{
    bool HasChanged(int fragmentSize, string? changeTrackingId);
}
