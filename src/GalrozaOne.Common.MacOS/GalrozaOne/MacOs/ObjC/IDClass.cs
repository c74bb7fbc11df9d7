/*
 * Represents an Objective-C class known only by its runtime handle. Two static caches map names to
 * handles and handles to instances, so one handle always yields the same Class object.
 */
using GalrozaOne.MacOs.Collection;

namespace GalrozaOne.MacOs.ObjC;

class IDClass : Class
{
    /// <summary>
    /// The ID by name
    /// </summary>
    private static readonly Cache<string, id> IDByName = new(null);

    /// <summary>
    /// The classes by identifier
    /// </summary>
    private static readonly Cache<id, Class?> ClassesByID = new(null);

    private bool _gotSuper;
    private id _super;

    /// <inheritdoc />
    public override Class? Super
    {
        get
        {
            // The superclass handle is fetched once. A root class gets nil, which GetClass turns
            // into null, and that ends GetSelfAndAncestors.
            if (!_gotSuper)
            {
                _gotSuper = true;
                _super = Runtime.class_getSuperclass(ID.nativeObject);
            }
            return GetClass(_super);
        }
    }

    /// <inheritdoc />
    public override string Name { get; }

    private IDClass(id id, string name) : base(id)
    {
        Name = name;
    }

    public static Class GetClass(string name) => GetClass(IDByName.Get(name, n => Runtime.objc_lookUpClass(n)));

    public static Class GetClass(id id) => ClassesByID.Get(id, CreateClass);

    /// <summary>
    /// A nil handle, or a handle with no class name, yields null instead of an instance.
    /// </summary>
    private static Class CreateClass(id id)
    {
        if (id == ObjC.id.nil)
            return null;
        var name = Runtime.ClassGetName(id);
        if (name == null)
            return null;
        return new IDClass(id, name);
    }
}
