/*
 * A mutable record of one entry's timestamp, path and optional size, with plain getters and
 * setters and no validation. The size stays null when unknown, and the path is null until it is
 * set.
 */
using System;
using GalrozaOne.IO.FS9;

internal sealed class EntryCheckpoint
{
	private DateTime timestamp;

	private EntryPath entryPath;

	private long? size;

	public DateTime GetTimestamp()
	{
		return timestamp;
	}

	public void SetTimestamp(DateTime value)
	{
		timestamp = value;
	}

	public EntryPath GetEntryPath()
	{
		return entryPath;
	}

	public void SetEntryPath(EntryPath value)
	{
		entryPath = value;
	}

	public long? GetSize()
	{
		return size;
	}

	public void SetSize(long? value)
	{
		size = value;
	}
}
