using System;

namespace GalrozaOne.Serialization;

/// <summary>
/// Marks a type that is never serialized, so that the data contract checks skip it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class NotSerializableAttribute : Attribute
{
}
