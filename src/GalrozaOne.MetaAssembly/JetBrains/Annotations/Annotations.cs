#pragma warning disable 1591
// ReSharper disable UnusedMember.Local

namespace JetBrains.Annotations
{
  using System;

  /// <summary>
  /// Indicates whether the marked element should be localized.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// Only stores the flag for analysis tools. Nothing here acts on it at run time.
    /// </summary>
    public LocalizationRequiredAttribute(bool required) => Required = required;

    /// <summary>
    /// Indicates whether the marked element should be localized.
    /// </summary>
    public bool Required { get; }
  }

  /// <summary>
  /// Indicates that one or more marked parameters should work like printf-style formatting string.
  /// </summary>
  /// <example><code>
  /// [StringFormatMethod("message")]
  /// void ShowError(string message, params object[] args) { /* do something */ }
  /// void Foo()
  /// {
  ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// Must name a parameter of the marked method, for example "message" in the example above, or
    /// the tool cannot find the format string.
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName)
      => FormatParameterName = formatParameterName;

    /// <summary>
    /// Name of the parameter holding the format string.
    /// </summary>
    public string FormatParameterName { get; }
  }

  /// <summary>
  /// Indicates that the marked method raises a property change notification,
  /// the given parameter holding the name of the changed property.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
    /// <summary>
    /// Must name the parameter of the marked method that carries the changed property's name.
    /// </summary>
    public NotifyPropertyChangedInvocatorAttribute(string parameterName)
      => ParameterName = parameterName;

    /// <summary>
    /// Name of the parameter holding the property name.
    /// </summary>
    public string ParameterName { get; }
  }

  /// <summary>
  /// Indicates an entity that is used implicitly somewhere else in the code
  /// (e.g. via reflection, runtime DI).
  /// <br/>
  /// Applicable to a type as well as to other symbols
  /// like method, constructor, property, event, field.
  /// <br/>
  /// Use it if Resharper complains about entities that have no visible links in the code
  /// (e.g. "unused entity", "entity is assigned but its value is never used"),
  /// but you know that the entity's value is used so that Resharper can't reveal.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
  public sealed class UsedImplicitlyAttribute : Attribute
  {
    /// <summary>
    /// Constructor for UsedImplicitAttribute class.
    /// </summary>
    /// <param name="useKindFlags">Specify what is considered to be used implicitly.</param>
    /// <param name="targetFlags">Specify which elements are considered to be used implicitly.</param>
    public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
    {
      // Both flag sets are stored as given, without validation or defaults.
      UseKindFlags = useKindFlags;
      TargetFlags = targetFlags;
    }

    /// <summary>
    /// Gets the kind of implicit use.
    /// </summary>
    public ImplicitUseKindFlags UseKindFlags { get; }

    /// <summary>
    /// Gets the targets of implicit use.
    /// </summary>
    public ImplicitUseTargetFlags TargetFlags { get; }
  }

  /// <summary>
  /// Should be used on attributes and causes Resharper to not mark symbols marked with such attributes
  /// as unused (as well as by other usage inspections).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public sealed class MeansImplicitUseAttribute : Attribute
  {
    /// <summary>
    /// Placed on attribute classes. Symbols carrying such an attribute are then treated as used,
    /// the same way as with UsedImplicitly.
    /// </summary>
    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
    {
      UseKindFlags = useKindFlags;
      TargetFlags = targetFlags;
    }

    /// <summary>
    /// Gets the kind of implicit use.
    /// </summary>
    [UsedImplicitly]
    public ImplicitUseKindFlags UseKindFlags { get; private set; }

    /// <summary>
    /// A set of <see cref="ImplicitUseTargetFlags"/> values.
    /// </summary>
    [UsedImplicitly]
    public ImplicitUseTargetFlags TargetFlags { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked parameter is a path.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public partial class PathReferenceAttribute : Attribute
  {
    /// <summary>
    /// The base path parameter is itself marked as a path, so tools treat its argument the same
    /// way.
    /// </summary>
    public PathReferenceAttribute([PathReference] string basePath)
      => BasePath = basePath;

    /// <summary>
    /// The base path.
    /// </summary>
    [NotNull]
    public string BasePath { get; }
  }

  /// <summary>
  /// Marks an element as part of the public API, so it is not reported as unused.
  /// </summary>
  [MeansImplicitUse]
  public sealed class PublicAPIAttribute : Attribute
  {
    /// <summary>
    /// NotNull is an annotation for analyzers only. Nothing in this constructor rejects null at run
    /// time.
    /// </summary>
    public PublicAPIAttribute([NotNull] string comment)
      => Comment = comment;

    /// <summary>
    /// Describes why the attributed element is considered to be part of the public API.
    /// </summary>
    [NotNull]
    public string Comment { get; }
  }
}
#pragma warning restore 1591
