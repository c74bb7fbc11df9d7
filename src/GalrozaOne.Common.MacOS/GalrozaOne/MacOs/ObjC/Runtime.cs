/*
 * Binds Objective-C runtime functions from libobjc and wraps them for reading class names,
 * property and method lists, the full class list and method type encodings. Native arrays from the
 * runtime are copied into managed nint arrays and their buffers released before returning, so
 * callers get a fixed snapshot. The static constructor loads several system frameworks before
 * first use so their classes are registered with the runtime.
 */
using System.Runtime.InteropServices;
using System.Text;
using GalrozaOne.MacOs.Collection;


namespace GalrozaOne.MacOs.ObjC;

public static class Runtime
{
    [DllImport("libobjc.dylib")]
    public static extern int dlopen(string name, int type);

    [DllImport("libobjc.dylib")]
    public static extern nint objc_lookUpClass(string name);

    [DllImport("libobjc.dylib")]
    public static extern nint objc_getClass(string name);

    [DllImport("libobjc.dylib")]
    public static extern int objc_getClassList(nint clsArray, int count);

    [DllImport("libobjc.dylib")]
    public static extern nint sel_registerName(string selectorName);

    [DllImport("libobjc.dylib")]
    public static extern nint class_copyMethodList(nint cls, ref int count);


    [DllImport("libobjc.dylib")]
    public static extern nint class_getName(nint cls);

    [DllImport("libobjc.dylib")]
    public static extern nint class_getSuperclass(nint cls);


    [DllImport("libobjc.dylib")]
    public static extern nint method_getName(nint method);

    [DllImport("libobjc.dylib")]
    public static extern nint property_getName(nint property);

    [DllImport("libobjc.dylib")]
    public static extern nint sel_getName(nint method);

    [DllImport("libobjc.dylib")]
    public static extern int method_getNumberOfArguments(nint method);

    [DllImport("libobjc.dylib")]
    public static extern void method_getArgumentType(nint method, int index, [Out] StringBuilder? dst, int dstLen);

    [DllImport("libobjc.dylib")]
    public static extern void method_getReturnType(nint method, [Out] StringBuilder? dst, int dstLen);

    [DllImport("libobjc.dylib")]
    public static extern nint object_getClass(nint obj);

    [DllImport("libobjc.dylib")]
    public static extern nint class_copyPropertyList(nint cls, ref int count);


    static Runtime()
    {
        // Runs before any member of Runtime is first used, so lookups such as objc_lookUpClass can
        // find AppKit, UniformTypeIdentifiers and CoreGraphics classes without the caller loading
        // those frameworks.
        dlopen("/System/Library/Frameworks/AppKit.framework/AppKit", 1);
        dlopen("/System/Library/Frameworks/UniformTypeIdentifiers.framework/UniformTypeIdentifiers", 1);
        dlopen("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", 1);
    }

    public static string ClassGetName(id classID)
    {
        // The runtime returns a C string; on non-Windows platforms PtrToStringAuto reads it as
        // UTF-8.
        return Marshal.PtrToStringAuto(class_getName(classID.nativeObject))!;
    }

    public static string PropertyGetName(id classID)
    {
        return Marshal.PtrToStringAuto(property_getName(classID.nativeObject))!;
    }

    private static IEnumerable<nint> GetMethods(id id)
    {
        int returnLength = 0;
        // The runtime writes the method count into returnLength and returns a buffer holding that
        // many method pointers.
        IntPtr methodArrayPtr = class_copyMethodList(id.nativeObject, ref returnLength);

        nint[] methods = new nint[returnLength];

        // With a count of zero nothing is copied and an empty array is returned.
        if (returnLength > 0)
            Marshal.Copy(methodArrayPtr, methods, 0, returnLength);
        Marshal.FreeHGlobal(methodArrayPtr);

        return methods;
    }

    private static IEnumerable<nint> GetProperties(id id)
    {
        int returnLength = 0;
        IntPtr propertyArrayPtr = class_copyPropertyList(id.nativeObject, ref returnLength);

        nint[] properties = new nint[returnLength];

        if (returnLength > 0)
            Marshal.Copy(propertyArrayPtr, properties, 0, returnLength);
        Marshal.FreeHGlobal(propertyArrayPtr);

        return properties;
    }

    public static IEnumerable<nint> ClassGetClassProperties(id id)
    {
        // object_getClass on a class object yields its metaclass, whose property list holds the
        // class-level properties.
        return GetProperties(object_getClass(id.nativeObject));
    }

    public static IEnumerable<nint> ClassGetProperties(id id)
    {
        return GetProperties(id);
    }

    /// <summary>
    /// Same metaclass lookup as ClassGetClassProperties, returning class (+) methods rather than
    /// instance methods.
    /// </summary>
    public static IEnumerable<nint> ClassGetClassMethods(id id)
    {
        return GetMethods(object_getClass(id.nativeObject));
    }

    public static IEnumerable<nint> ClassGetMethods(id id)
    {
        return GetMethods(id);
    }

    public static IEnumerable<nint> ObjcGetClassList()
    {
        // A null buffer with count 0 asks only for the number of registered classes; the second
        // call then fills a buffer sized for that many pointers.
        int returnLength = objc_getClassList(IntPtr.Zero, 0);

        IntPtr array = Marshal.AllocHGlobal(Marshal.SizeOf<IntPtr>() * returnLength);
        objc_getClassList(array, returnLength);

        nint[] returnValues = new nint[returnLength];
        if (returnLength > 0)
            Marshal.Copy(array, returnValues, 0, returnLength);
        Marshal.FreeHGlobal(array);

        return returnValues;
    }

    public static string MethodGetArgumentType(nint method, int argumentIndex)
    {
        // The capacity is passed as the destination length, so the runtime writes at most that
        // many characters of the type encoding.
        StringBuilder sb = new StringBuilder(1024);
        method_getArgumentType(method, argumentIndex, sb, sb.Capacity);
        return sb.ToString();
    }

    public static string MethodGetReturnType(nint method)
    {
        StringBuilder sb = new StringBuilder(1024);
        method_getReturnType(method, sb, sb.Capacity);
        return sb.ToString();
    }
}
