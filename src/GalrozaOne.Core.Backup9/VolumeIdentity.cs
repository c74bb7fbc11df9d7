/*
 * An immutable pair of a label and a volume id with value equality. Identities are equal only when
 * both parts match under their types' default comparers, and the hash mixes both parts. They can
 * therefore key dictionaries or sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class VolumeIdentity<TLabel, TVolumeId>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TLabel label;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TVolumeId volumeId;

    [DebuggerHidden]
    public VolumeIdentity(TLabel label, TVolumeId volumeId)
    {
        this.label = label;
        this.volumeId = volumeId;
    }

    public TLabel GetLabel()
    {
        return label;
    }

    public TVolumeId GetVolumeId()
    {
        return volumeId;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        VolumeIdentity<TLabel, TVolumeId> other = obj as VolumeIdentity<TLabel, TVolumeId>;
        if ((object)this == other)
        {
            return true;
        }
        // The label is checked first, and the volume id only when the labels match. Two volumes
        // with the same id but different labels are therefore unequal.
        if (other != null && EqualityComparer<TLabel>.Default.Equals(label, other.label))
        {
            return EqualityComparer<TVolumeId>.Default.Equals(volumeId, other.volumeId);
        }
        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash is (1661538573 + hash(label)) * -1521134295 + hash(volumeId), using wrapping
        // int arithmetic and 0 for a null part.
        return (1661538573 + EqualityComparer<TLabel>.Default.GetHashCode(label)) * -1521134295 + EqualityComparer<TVolumeId>.Default.GetHashCode(volumeId);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider provider = null;
        string format = "{{ label = {0}, volumeId = {1} }}";
        object[] args = new object[2];
        args[0] = label != null ? label.ToString() : null;
        args[1] = volumeId != null ? volumeId.ToString() : null;
        return string.Format(provider, format, args);
    }
}
