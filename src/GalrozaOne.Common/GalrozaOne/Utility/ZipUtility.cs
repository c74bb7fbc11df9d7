using System.IO.Compression;

namespace GalrozaOne.Utility;

/// <summary>
/// ZIP utility class
/// </summary>
public static class ZipUtility
{
    /// <summary>
    /// Tests whether specified zip is safe.
    /// </summary>
    /// <param name="path">The path to test.</param>
    /// <param name="maximumEntries">The maximum entries; when reached, zip is NOT safe.</param>
    /// <param name="maximumEntrySize">The maximum entry size; when reached, zip is NOT safe.</param>
    /// <param name="maximumRatio">The maximum ratio. When any entry ratio is reached, zip is NOT safe.</param>
    /// <returns>
    ///   <c>true</c> if this instance safe zip; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSafeZip(IO.FS9.EntryPath path, int maximumEntries = 10 * 1000, int maximumEntrySize = 1000 * 1000 * 1000,
        double maximumRatio = 10)
    {
        // Any failure to open or read, such as a corrupt archive or a missing file, counts as
        // unsafe.
        try
        {
            var totalSizeRead = 0;
            var entries = 0;
            using (var stream = new FileStream(path.ToPlatform(), FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // check all entries
                foreach (var zipEntry in zip.Entries)
                {
                    // The count is checked only after the entry is read, so maximumEntries+1
                    // entries are read before rejection.
                    entries++;
                    using var zipStream = zipEntry.Open();
                    var buffer = new byte[1024];
                    int sizeRead, entrySizeRead = 0;
                    do
                    {
                        // Decompresses for real instead of trusting the declared sizes, since the
                        // headers can understate them.
                        sizeRead = zipStream.Read(buffer, 0, buffer.Length);
                        entrySizeRead += sizeRead;
                        totalSizeRead += sizeRead;
                        // Checked on every chunk, so a high-ratio entry stops early; a zero
                        // CompressedLength gives infinity after the first bytes and fails.
                        var ratio = (double)entrySizeRead / zipEntry.CompressedLength;
                        if (ratio > maximumRatio)
                            return false;
                    } while (sizeRead > 0);

                    // entry is too big
                    if (entrySizeRead > maximumEntrySize)
                        return false;

                    // too many entries
                    if (entries > maximumEntries)
                        return false;
                }

                // everything was fine!
                return true;
            }
        }
        catch
        {
            // this is fishy
            return false;
        }
    }
}
