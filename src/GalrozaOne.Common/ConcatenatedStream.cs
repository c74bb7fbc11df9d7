/*
 * Presents a list of files as one continuous read stream. The constructor looks up each file's
 * latest version and gives each segment a starting offset equal to the sum of the lengths before
 * it. The SparseStream base then calls GetStream with an absolute position to get the file that
 * holds it, already positioned, plus that file's absolute range. It calls ReleaseStream to close
 * the file again. Files are opened only when first reached and are reopened after release.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

internal sealed class ConcatenatedStream : SparseStream
{
	private readonly IFileSystem9 fileSystem;

	private readonly IList<Segment> segments;

	public ConcatenatedStream(IEnumerable<EntryPath> paths, IFileSystem9 fileSystem)
	{
		// A null file system falls back to the local one.
		this.fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
		segments = paths.Select(CreateSegment).ToList();
		// The null-conditional chain also catches a missing version, so Segment.GetLength can read
		// the values without further checks.
		if (segments.Any(segment => segment.Version?.Size?.MainDataForkLength == null))
		{
			throw new FileSystem9Exception("Files must have length", segments.First().Path, null);
		}
		// Offsets add up in order. For lengths 10 and 5, the offsets are 0 and 10, and the total
		// is 15.
		long offset = 0L;
		foreach (Segment segment in segments)
		{
			segment.Offset = offset;
			offset += segment.GetLength();
		}
	}

	protected override Stream GetStream(long position, out long start, out long end)
	{
		for (int i = 0; i < segments.Count; i++)
		{
			Segment segment = segments[i];
			long? segmentEnd = segment.Offset + segment.GetLength();
			// The last segment is widened by one byte, so the end-of-stream position still
			// resolves. With lengths 10 and 5, position 15 maps to the second file and seeks to 5.
			if (i == segments.Count - 1)
			{
				segmentEnd = segmentEnd + 1L;
			}
			if (position >= segment.Offset && position < segmentEnd)
			{
				if (segment.Stream == null)
				{
					segment.Stream = fileSystem.Open(segment.Path, null, EntryAccess.Read, null, null);
				}
				segment.Stream.Seek(position - segment.Offset.Value, SeekOrigin.Begin);
				start = segment.Offset.Value;
				end = segment.Offset.Value + segment.GetLength();
				return segment.Stream;
			}
		}
		// If a position falls in no segment, the result is null with an empty range.
		end = (start = 0L);
		return null;
	}

	protected override void ReleaseStream(Stream stream)
	{
		foreach (Segment segment in segments)
		{
			if (segment.Stream != stream)
			{
				continue;
			}
			segment.Stream.Dispose();
			segment.Stream = null;
			return;
		}
	}

	protected override long? GetLength()
	{
		return segments.Sum(segment => segment.GetLength());
	}

	private Segment CreateSegment(EntryPath path)
	{
		Segment segment = new Segment();
		segment.Path = path;
		segment.Version = fileSystem.GetLatestVersions(path, EntryAccess.Read, null, null)?.FirstOrDefault();
		return segment;
	}

	private sealed class Segment
	{
		public EntryPath Path;

		public EntryVersionInformation Version;

		public Stream Stream;

		public long? Offset;

		public long GetLength()
		{
			return Version.Size.MainDataForkLength.Value;
		}
	}
}
