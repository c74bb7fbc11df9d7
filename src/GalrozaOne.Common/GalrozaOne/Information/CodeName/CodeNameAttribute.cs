using System.Linq;
using System.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Information.CodeName;

/// <summary>
/// Code name attribute
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
public class CodeNameAttribute : Attribute
{
    /// <summary>
    /// Editor's name
    /// </summary>
    private string? _editor;

    /// <summary>
    /// Application name
    /// </summary>
    private string? _product;

    /// <summary>
    /// Tool name (within application)
    /// </summary>
    private string? _tool;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeNameAttribute"/> class.
    /// </summary>
    /// <param name="editor">The editor.</param>
    /// <param name="product">The product.</param>
    /// <param name="tool">The tool.</param>
    public CodeNameAttribute(string editor, string? product, string? tool)
    {
        Editor = editor;
        Product = product;
        Tool = tool;
    }

    /// <summary>
    /// Gets the Editor's name.
    /// </summary>
    public string? Editor { get => _editor; set => _editor = value; }

    /// <summary>
    /// Application's name.
    /// </summary>
    public string? Product { get => _product; set => _product = value; }

    /// <summary>
    /// Tool name (within application).
    /// </summary>
    public string? Tool { get => _tool; set => _tool = value; }

    /// <summary>
    /// Gets the version, from <see cref="AssemblyVersionAttribute"/>.
    /// </summary>
    /// <returns></returns>
    public static Version? GetVersion(Assembly? assembly)
    {
        // Returns null when the assembly is null or carries no AssemblyVersionAttribute.
        var assemblyVersion = assembly?.GetName().Version?.ToString();
        if (assemblyVersion is null)
            return null;

        // A version string that does not parse leaves version null, so the caller gets null rather
        // than an exception.
        Version.TryParse(assemblyVersion, out var version);
        return version;
    }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <returns></returns>
    public static Version GetVersion()
    {
        // The entry assembly wins. Otherwise the lowest version among loadable assemblies is used,
        // and 9.0 only when none yields one.
        return GetVersion(Assembly.GetEntryAssembly())
               ?? AppDomainUtility.GetLoadableAssemblies(AppDomain.CurrentDomain)
                   .Select(GetVersion)
                   .Where(v => v!=null)
                   .MinBy(v => v)
               ?? new Version(9, 0);
    }

    /// <summary>
    /// Gets the attribute.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>Attribute, if any</returns>
    public static (CodeNameAttribute attribute ,Assembly assembly)? GetAttribute(Assembly? assembly) 
        => assembly?.GetCustomAttribute<CodeNameAttribute>() is { } attribute ? (attribute, assembly) : null;

    /// <summary>
    /// Gets parts of the editor product name.
    /// </summary>
    /// <value>
    /// The attribute parts.
    /// </value>
    private static IEnumerable<string> GetAttributeParts()
    {
        // GetAttribute always returns an attribute, falling back to DefaultAttribute, so ca is
        // never null here.
        CodeNameAttribute ca = GetAttribute();
        // Empty parts are dropped, so positions shift. With no Product, Tool becomes the second
        // part and ProductName returns it.
        return new[] { ca.Editor, ca.Product, ca.Tool }
            .Where(a => !a.IsNullOrEmpty());
    }

    /// <summary>
    /// Gets the attribute.
    /// </summary>
    /// <returns></returns>
    public static CodeNameAttribute GetAttribute()
    {
        // Each call scans the loaded assemblies again. Only MainAssembly caches its result.
        return GetAttributeAndAssembly().attribute;
    }

    /// <summary>
    /// This object is used when nothing is found
    /// </summary>
    private static readonly CodeNameAttribute DefaultAttribute = new("Galroza·One", null, null);

    /// <summary>
    /// Gets the attribute and the assembly.
    /// </summary>
    /// <returns></returns>
    public static (CodeNameAttribute attribute, Assembly assembly) GetAttributeAndAssembly()
    {
        // When several assemblies define the attribute, sorting by Editor, Product and Tool picks
        // the same one whatever the load order. The default is paired with this library's own
        // assembly.
        return
            // find it in entry assembly
            GetAttribute(Assembly.GetEntryAssembly()) ??

            // or else, let's have one assembly that defines it
            AppDomainUtility.GetLoadableAssemblies(AppDomain.CurrentDomain)
                .Select(GetAttribute)
                .Where(a => a != null)
                .OrderBy(a => a!.Value.attribute.Editor)
                .ThenBy(a => a!.Value.attribute.Product)
                .ThenBy(a => a!.Value.attribute.Tool)
                .FirstOrDefault()

            // or else... let's have one "unset" component
            ?? new(DefaultAttribute, Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Gets the name of the editor.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public static string EditorName => GetAttributeParts().First();

    /// <summary>
    /// Gets the tool (parts).
    /// </summary>
    /// <value>
    /// The tool (parts).
    /// </value>
    public static IEnumerable<string> ToolParts => GetAttributeParts();

    /// <summary>
    /// Gets the product (parts).
    /// </summary>
    /// <value>
    /// The product (parts).
    /// </value>
    public static IEnumerable<string> ProductParts => GetAttributeParts().Take(2);

    /// <summary>
    /// Gets the product.
    /// </summary>
    /// <value>
    /// The product.
    /// </value>
    public static string ProductName => ProductParts.Last();

    /// <summary>
    /// Holds the main assembly - this is the assembly that effectively embeds the attribute
    /// </summary>
    private static Assembly? _mainAssembly;

    /// <summary>
    /// Gets the main assembly.
    /// </summary>
    /// <value>
    /// The main assembly.
    /// </value>
    public static Assembly MainAssembly => _mainAssembly ??= GetAttributeAndAssembly().assembly;
}
