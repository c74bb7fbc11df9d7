using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalrozaOne.Information;
using GalrozaOne.Information.CodeName;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// Log9 call context
/// </summary>
[DataContract(Name = "Log9CallContext")]
public class Log9CallContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Log9CallContext"/> class.
    /// </summary>
    /// <param name="methodName">Name of the method.</param>
    /// <param name="className">Name of the class.</param>
    /// <param name="threadName">Name of the thread.</param>
    /// <param name="applicationName">Name of the application.</param>
    protected Log9CallContext(string? methodName, string? className, string? threadName, string? applicationName)
    {
        MethodName = methodName;
        ClassName = className;
        ThreadName = threadName;
        ApplicationName = applicationName;
    }

    /// <summary>
    /// Gets the name of the method.
    /// </summary>
    /// <value>
    /// The name of the method.
    /// </value>
    [DataMember(Name = "MethodName")]
    public string? MethodName { get; init; }

    /// <summary>
    /// Gets the name of the class.
    /// </summary>
    /// <value>
    /// The name of the class.
    /// </value>
    [DataMember(Name = "ClassName")]
    public string? ClassName { get; init; }

    /// <summary>
    /// Gets the name of the thread.
    /// </summary>
    /// <value>
    /// The name of the thread.
    /// </value>
    [DataMember(Name = "ThreadName")]
    public string? ThreadName { get; init; }

    /// <summary>
    /// Gets the name of the application.
    /// </summary>
    /// <value>
    /// The name of the application.
    /// </value>
    [DataMember(Name = "ApplicationName")]
    public string? ApplicationName { get; init; }

    private static string? _version;

    /// <summary>
    /// The version is computed once and then cached for the life of the process. It is built from
    /// the tool parts after the first one, joined with "/", and then "/" plus the version. For
    /// example, parts [a, b, c] with version 1.2 give "b/c/1.2".
    /// </summary>
    private static string GetVersion() => _version ??= $"{string.Join("/", CodeNameAttribute.ToolParts.Skip(1))}/{CodeNameAttribute.GetVersion()}";

    /// <summary>
    /// Gets Log9 context from current call context.
    /// </summary>
    /// <returns></returns>
    // ReSharper disable once MemberCanBeInternal
    public static Log9CallContext? FromCurrentContext()
    {
        var fiber = Fiber.Current;
        // When the fiber has no name, "-" is used in its place, giving a thread name such as "-
        // (7)".
        var threadName = $"{fiber.Name ?? "-"} ({fiber.ID})";
        // The caller might be null if every frame on the stack belongs to the logging
        // infrastructure. In that case both the method and class names become "(unknown)".
        var callerMethod = GetMethod();
        return new(callerMethod?.Name ?? "(unknown)", callerMethod is null ? "(unknown)" : callerMethod.DeclaringType!.FullName,
            threadName, GetVersion());
    }

    private static MethodBase? GetMethod()
    {
        // Two frames are skipped so the walk starts above this method and FromCurrentContext.
        var stackTrace = new StackTrace(2);
        for (var i = 0; i < stackTrace.FrameCount; i++)
        {
            var method = stackTrace.GetFrame(i)!.GetMethod();
            // The check is made against the outermost declaring type, so nested and
            // compiler-generated types inside the logging classes are skipped as well.
            var @class = TypeUtility.GetSelfAndDeclaringTypes(method.DeclaringType).Last();
            // Frames are skipped when they belong to the logging classes or writers, or when their
            // outermost type is compiler-generated. This means the first user method found is the
            // one that is reported.
            if (typeof(StackTrace).IsAssignableFrom(@class)
                || typeof(Log9).IsAssignableFrom(@class)
                || typeof(Log9Utility).IsAssignableFrom(@class)
                || typeof(Log9Event).IsAssignableFrom(@class)
                || typeof(Log9Entry).IsAssignableFrom(@class)
                || typeof(ILog9Writer).IsAssignableFrom(@class)
                || @class.GetCustomAttribute<CompilerGeneratedAttribute>() != null
                )
                continue;
            return method;
        }
        return null;
    }
}
