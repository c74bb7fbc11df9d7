/*
 * Maps a .NET Type to the Objective-C class registered under the type's simple Name, with each
 * mapping created through a shared cache; Super resolves the .NET base type the same way.
 */
using GalrozaOne.MacOs.Collection;

namespace GalrozaOne.MacOs.ObjC;

internal class TypeClass : Class
{
    private static readonly Cache<Type, Class> ClassesByType = new Cache<Type, Class>(null);

    private readonly Type _type;

    public override Class Super => GetClass(_type.BaseType!)!;

    public override string Name => _type.Name;

    private TypeClass(id id, Type type) : base(id)
    {
        _type = type;
    }

    public static Class? GetClass(Type? type)
    {
        if (type == null)
            return null;

        return ClassesByType.Get(type, CreateClass);
    }

    private static string GetClassName(Type type)
    {
        return type.Name;
    }

    private static Class? CreateClass(Type type)
    {
        string className = GetClassName(type);
        // objc_lookUpClass is tried first, then objc_getClass; if neither finds the name, null is
        // returned and no TypeClass is created.
        id classID = Runtime.objc_lookUpClass(className);
        if (classID == id.nil)
            classID = Runtime.objc_getClass(className);
        if (classID == id.nil)
            return null;
        return new TypeClass(classID, type);
    }
}
