namespace GalrozaOne.MacOs.ObjC;

/// <summary>
/// Objective-C object identifier, wrapping the native pointer.
/// </summary>
public readonly struct id
{
    /// <summary>
    /// Objective C uses "nil" to give a name to nonexistent objects - here, this is the "nil" object.
    /// </summary>
    public static readonly id nil;

    /// <summary>
    /// The native object
    /// </summary>
    public readonly nint nativeObject;

    /// <summary>
    /// Initializes an empty instance of the <see cref="id"/> struct (i.e. "nil").
    /// </summary>
    public id()
    {
        // nil is left at its default, so default(id), new id() and id.nil all compare equal.
        this.nativeObject = IntPtr.Zero;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="id"/> struct.
    /// </summary>
    public id(nint nativeObject)
    {
        this.nativeObject = nativeObject;
    }

    /// <summary>
    /// Supports casting from <see cref="nint"/> to <see cref="id"/>
    /// </summary>
    /// <param name="nativeObject"></param>
    public static implicit operator id(nint nativeObject) => new(nativeObject);

    public override string ToString()
    {
        // Always 16 hex digits, e.g. 0x1F0 prints as 00000000000001F0.
        return nativeObject.ToString("X16");
    }

    /// <summary>
    /// Identity is the pointer value alone.
    /// </summary>
    public static bool operator ==(id a, id b) => a.nativeObject == b.nativeObject;
    public static bool operator !=(id a, id b) => !(a.nativeObject == b.nativeObject);
    public bool Equals(id other) {
        return other.nativeObject.Equals(nativeObject);
    }
    public override bool Equals(object? obj) {
        return obj is id other && Equals(other);
    }
    public override int GetHashCode() => nativeObject.GetHashCode();
}
