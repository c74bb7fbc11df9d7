// Stand-in for the aspect weaver's API (MrAdvice): base class of advice attributes.
using System;

namespace GalrozaOne.MrAdvice.Advice;

/// <summary>
/// Base class for an advice given as an attribute.
/// </summary>
public abstract class Advice : Attribute, IAdvice
{
}
