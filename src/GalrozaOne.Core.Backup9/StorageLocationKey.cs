/*
 * An immutable four-part composite key of folder, drive, drive summary and storage descriptor,
 * compared by value. Two keys are equal only when all four parts match under their types' default
 * comparers. The hash folds all four parts together, so equal keys land in the same bucket of a
 * dictionary or hash set. ToString lists the four parts for debugging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class StorageLocationKey<TFolder, TDrive, TDriveSummary, TStorageDescriptor>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TFolder folder;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TDrive drive;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TDriveSummary driveSummary;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TStorageDescriptor storageDescriptor;

    [DebuggerHidden]
    public StorageLocationKey(TFolder folder, TDrive drive, TDriveSummary driveSummary, TStorageDescriptor storageDescriptor)
    {
        this.folder = folder;
        this.drive = drive;
        this.driveSummary = driveSummary;
        this.storageDescriptor = storageDescriptor;
    }

    public TFolder GetFolder()
    {
        return folder;
    }

    public TDrive GetDrive()
    {
        return drive;
    }

    public TDriveSummary GetDriveSummary()
    {
        return driveSummary;
    }

    public TStorageDescriptor GetStorageDescriptor()
    {
        return storageDescriptor;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        StorageLocationKey<TFolder, TDrive, TDriveSummary, TStorageDescriptor> other = obj as StorageLocationKey<TFolder, TDrive, TDriveSummary, TStorageDescriptor>;
        if ((object)this == other)
        {
            return true;
        }
        // The parts are compared in field order and the check stops at the first mismatch. The
        // storage descriptor is compared only when the first three already match.
        if (other != null && EqualityComparer<TFolder>.Default.Equals(folder, other.folder) && EqualityComparer<TDrive>.Default.Equals(drive, other.drive) && EqualityComparer<TDriveSummary>.Default.Equals(driveSummary, other.driveSummary))
        {
            return EqualityComparer<TStorageDescriptor>.Default.Equals(storageDescriptor, other.storageDescriptor);
        }
        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Each step multiplies the running value by -1521134295 and adds the next part's hash,
        // with wrapping int overflow. A null part adds 0. Because the parts enter in a fixed
        // order, swapping two values with different hashes changes the result.
        return (((-375173516 + EqualityComparer<TFolder>.Default.GetHashCode(folder)) * -1521134295 + EqualityComparer<TDrive>.Default.GetHashCode(drive)) * -1521134295 + EqualityComparer<TDriveSummary>.Default.GetHashCode(driveSummary)) * -1521134295 + EqualityComparer<TStorageDescriptor>.Default.GetHashCode(storageDescriptor);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider provider = null;
        // Doubled braces print literally, and null parts appear as empty text.
        string format = "{{ Folder = {0}, Drive = {1}, DriveSummary = {2}, StorageDescriptor = {3} }}";
        object[] args = new object[4];
        args[0] = folder != null ? folder.ToString() : null;
        args[1] = drive != null ? drive.ToString() : null;
        args[2] = driveSummary != null ? driveSummary.ToString() : null;
        args[3] = storageDescriptor != null ? storageDescriptor.ToString() : null;
        return string.Format(provider, format, args);
    }
}
