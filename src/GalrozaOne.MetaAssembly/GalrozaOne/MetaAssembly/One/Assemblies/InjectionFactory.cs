using System.Collections.Generic;
using System.Reflection;

namespace GalrozaOne.MetaAssembly.One.Assemblies;

/// <summary>
/// Resolves the injections of a constructor before it runs: fills the arguments left null and lists what it gave.
/// </summary>
/// <param name="constructor">The constructor about to run.</param>
/// <param name="arguments">Its arguments, changed in place.</param>
/// <returns>The injections made.</returns>
public delegate IReadOnlyList<Injection> InjectionFactory(ConstructorInfo constructor, IList<object?> arguments);
