using System.Collections.Generic;

namespace GalrozaOne.MetaAssembly.One.Assemblies;

/// <summary>
/// Handles the injections once the constructor has run.
/// </summary>
/// <param name="instance">The new instance.</param>
/// <param name="injections">The injections made into its constructor.</param>
public delegate void InjectionHandler(object instance, IReadOnlyList<Injection> injections);
