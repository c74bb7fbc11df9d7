/*
 * Wraps a native Objective-C selector pointer; values holding the same pointer compare equal and
 * hash alike, and the implicit conversion lets nint results such as those of sel_registerName be
 * stored directly.
 */
namespace GalrozaOne.MacOs.ObjC;

public struct SEL
{
    public readonly nint nativeObject;

    public SEL()
    {
        // Gives a zero selector, the same value as default(SEL).
        nativeObject = IntPtr.Zero;
    }

    public SEL(nint nativeObject)
    {
        this.nativeObject = nativeObject;
    }
    public static implicit operator SEL(nint nativeObject)
    {
        return new SEL(nativeObject);
    }

    public override string ToString()
    {
        // Prints the pointer as a number, not the selector name.
        return nativeObject.ToString();
    }

    public static bool operator ==(SEL a, SEL b)
    {
        return a.nativeObject == b.nativeObject;
    }

    public static bool operator !=(SEL a, SEL b)
    {
        return a.nativeObject != b.nativeObject;
    }

    public bool Equals(SEL other)
    {
        return other.nativeObject.Equals(nativeObject);
    }

    public override bool Equals(object? obj)
    {
        return obj is SEL && Equals((SEL)obj);
    }

    public override int GetHashCode()
    {
        return nativeObject.GetHashCode();
    }
}
