using GalrozaOne.MacOs.Collection;
using GalrozaOne.MacOs.ObjC.Reflection;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalrozaOne.MacOs.ObjC;

/// <summary>
/// This class enables finding methods
/// </summary>
/// <seealso cref="GalrozaOne.MacOs.ObjC.IID" />
public abstract class Class : IID
{
    /// <summary>
    /// The class description by type
    /// </summary>
    private static readonly Cache<Class, ClassInformation> ClassDescriptionByType = new(null);

    /// <summary>
    /// Gets the super class.
    /// </summary>
    /// <value>
    /// The super.
    /// </value>
    public abstract Class? Super { get; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public abstract string Name { get; }

    public id ID { get; }

    protected Class(id id)
    {
        ID = id;
    }

    public static Class From<T>() => From(typeof(T));

    public static Class From(Type type) => TypeClass.GetClass(type) ?? throw new TypeLoadException("Couldn’t load type '" + type.FullName + "'");

    public static Class From(id classID) => IDClass.GetClass(classID) ?? throw new TypeLoadException($"Couldn’t find class from ID '{classID}'");

    public static Class From(string className) => IDClass.GetClass(className) ?? throw new TypeLoadException("Couldn’t find class from name '" + className + "'");

    public static implicit operator id(Class @class) => @class.ID;

    #region Equality
    public bool Equals(Class? @class)
    {
        if (@class == null)
            return false;
        return ID == @class.ID;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as Class);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return ID.GetHashCode();
    }
    #endregion
    #region Methods
    /// <summary>
    /// Loads the class description.
    /// </summary>
    /// <param name="class">The class.</param>
    /// <returns></returns>
    private ClassInformation LoadClassDescription(Class @class)
    {
        // Class methods are listed ahead of instance methods in the combined array.
        return new ClassInformation(GetMethods(@class, true).Concat(GetMethods(@class, false)).ToArray());
    }

    /// <summary>
    /// Gets the methods.
    /// </summary>
    /// <param name="class">The class.</param>
    /// <param name="classMethods">if set to <c>true</c> [class methods].</param>
    private IEnumerable<MethodInformation> GetMethods(Class @class, bool classMethods)
    {
        // Methods that fail to load, or whose selector starts with an underscore, come back null
        // and are dropped here.
        return GetMethodsSelectors(@class, classMethods).Select(m => LoadMethodInformation(m, classMethods)).Where(m => m != null);
    }

    private static IEnumerable<nint> GetMethodsSelectors(Class @class, bool classMethods) => classMethods
        ? Runtime.ClassGetClassMethods(@class.ID)
        : Runtime.ClassGetMethods(@class.ID);

    private MethodInformation LoadMethodInformation(nint method, bool classMethods)
    {
        var methodSelector = (SEL)Runtime.method_getName(method);
        var selectorName = Marshal.PtrToStringAnsi(Runtime.sel_getName(methodSelector.nativeObject));
        // probably not a good thing to use (and would use much memory) to create System.String for name
        // but we only do that when loading, so it's not that important... most of the time
        try
        {
            // Selectors starting with an underscore never appear in the method list.
            if (selectorName.StartsWith("_")) return null;

            // Splitting on ':' gives one entry per selector part plus a trailing empty one;
            // "initWithX:y:" gives ["initWithX", "y", ""].
            var splitNames = selectorName.Split(':');
            // The count includes the two hidden arguments, receiver and _cmd, so "initWithX:y:"
            // reports 4.
            var argumentCount = Runtime.method_getNumberOfArguments(method);
            var argumentsTypes = new List<ParameterInformation>();
            for (var r = 0; r < argumentCount; r++)
            {
                var objCType = Runtime.MethodGetArgumentType(method, r);
                var name = GetParameterName(r, classMethods, splitNames);
                argumentsTypes.Add(ParameterInformation.Decode(objCType, name));
            }
            var objcReturnType = Runtime.MethodGetReturnType(method);
            var returnType = ParameterInformation.Decode(objcReturnType);
            return new MethodInformation(selectorName, methodSelector, classMethods, argumentsTypes.ToArray(), returnType);
        }
        catch
        {
            // Any decoding failure drops only this method; the rest of the class description still
            // loads.
            Console.WriteLine("literalName = " + selectorName + " Class = " + Name);
        }
        return null;
    }

    private static string GetParameterName(int parameterIndex, bool isClassMethod, string[] selectorAndParameters)
    {
        string parameterName;
        switch (parameterIndex)
        {
            case 0: // MetaClass or class
                // Index 0 is the receiver: the class object for class methods, the instance
                // otherwise.
                parameterName = isClassMethod ? "class" : "self";
                break;
            case 1: // selector
                parameterName = "_cmd";
                break;
            case 2: // should start with With
                // The first visible argument is named from the first selector part, taken from its
                // last capital letter and lowercased: "initWithFrame" gives "frame".
                parameterName = GetLowerParameterName(selectorAndParameters[0]);
                break;
            default:
                // Later arguments use the selector part at index - 2; for "initWithX:y:", index 3
                // gives "y".
                parameterName = selectorAndParameters[parameterIndex - 2];
                break;
        }
        return parameterName;
    }

    private static string GetLowerParameterName(string argumentName)
    {
        // Scans from the end; a part with no capital letter comes back unchanged, e.g. "count".
        for (int i = argumentName.Length - 1; i >= 0; i--)
        {
            if (char.IsUpper(argumentName[i]))
            {
                argumentName = argumentName.Substring(i).ToLower();
                break;
            }
        }
        return argumentName;
    }

    public MethodInformation[] GetMethods()
    {
        return Information.Methods;
    }

    /// <summary>
    /// Built on first access through the cache, keyed by this class, which compares by ID.
    /// </summary>
    private ClassInformation Information => ClassDescriptionByType.Get(this, LoadClassDescription);
    #endregion
    #region Find

    public MethodInformation? FindMethod(string selectorName, object[] namedArguments)
    {
        // The items from EnumerateOdds are taken as argument names; any non-string among them
        // makes the cast throw.
        var argumentsNames = namedArguments.EnumerateOdds().Cast<string>().ToArray();
        // Any extra argument at all counts as a first argument being present.
        return FindMethod(selectorName, namedArguments.Length > 0, argumentsNames);
    }

    public MethodInformation FindMethod(string selectorName, bool hasFirstArgument, string[] argumentsNames)
    {
        // An unknown selector returns null without output; warnings are printed only when the
        // selector exists but no overload matches.
        if (!Information.MethodsBySelector.TryGetValue(selectorName, out var methods)) return null;
        // The first matching overload wins, so list order decides between overloads that both
        // match.
        var method = methods.FirstOrDefault(m => m.Matches(hasFirstArgument, argumentsNames));
        if (method != null)
            return method;

        Console.WriteLine("Warning: found no overload for “" + selectorName + "”");
        Console.WriteLine("Expected parameters: " + (hasFirstArgument ? "(firstArgument)" : "") + " " + string.Join(" ", argumentsNames));
        foreach (var m in methods)
            Console.WriteLine($"Found overload: {m}");
        return null;
    }

    /// <summary>
    /// Sends <paramref name="selectorName"/> selector to class with specified parameters.
    /// </summary>
    /// <typeparam name="TResult">The type of the t result.</typeparam>
    /// <param name="selectorName">Selector name.</param>
    /// <param name="namedExtraArguments">Extra parameters.</param>
    /// <returns>Method result</returns>
    /// <exception cref="InvalidOperationException">The instance is used as class.</exception>
    /// <exception cref="MissingMethodException">Can’t find selector with specified parameters.</exception>
    public TResult SendClass<TResult>(string selectorName, params object[] namedExtraArguments)
    {
        var (method, orderedArguments) = GetMethodAndArguments(selectorName, namedExtraArguments);
        // Lookup does not filter class versus instance methods, so the kind is checked after the
        // match.
        if (!method.IsClass)
            throw new InvalidOperationException("Instance method invoked as class method");
        // The receiver is this class's own ID; the boxed result must be castable to TResult or
        // this throws.
        return (TResult)method.Invoke(ID, orderedArguments);
    }

    /// <summary>
    /// Sends <paramref name="selectorName"/> selector to instance with specified parameters.
    /// </summary>
    /// <typeparam name="TResult">The type of the t result.</typeparam>
    /// <param name="id">ID to send message to.</param>
    /// <param name="selectorName">Selector name.</param>
    /// <param name="namedExtraArguments">Extra parameters.</param>
    /// <returns>Method result</returns>
    /// <exception cref="InvalidOperationException">The instance is used as class.</exception>
    /// <exception cref="MissingMethodException">Can’t find selector with specified parameters.</exception>
    public TResult SendInstance<TResult>(id id, string selectorName, params object[] namedExtraArguments)
    {
        var (method, orderedArguments) = GetMethodAndArguments(selectorName, namedExtraArguments);
        if (method.IsClass)
        {
            var argumentsNames = namedExtraArguments.EnumerateOdds().Cast<string>().ToArray();
            var instanceMethod = Information.MethodsBySelector[selectorName].FirstOrDefault(m => !m.IsClass && m.Matches(namedExtraArguments.Length > 0, argumentsNames));
            if (instanceMethod == null)
                throw new InvalidOperationException("Class method invoked as instance method");
            method = instanceMethod;
            orderedArguments = method.GetOrderedArguments(namedExtraArguments);
        }
        // The receiver is the given id, not this class.
        return (TResult)method.Invoke(id, orderedArguments);
    }

    private (MethodInformation, object[]) GetMethodAndArguments(string selectorName, object[] namedExtraArguments)
    {
        Console.WriteLine("MethodInformation - Selector : " + selectorName);
        var method = FindMethod(selectorName, namedExtraArguments);
        // A null from FindMethod becomes MissingMethodException here, so callers never receive a
        // null method.
        if (method == null)
            throw new MissingMethodException($"Method {selectorName}:{string.Join(":", namedExtraArguments.EnumerateOdds())} not found");
        var orderedArguments = method.GetOrderedArguments(namedExtraArguments);
        return (method, orderedArguments);
    }
    #endregion
}
