namespace GalrozaOne.Reflection;

/// <summary>
///     Called when a property value is updated
/// </summary>
/// <typeparam name="TProperty">The type of the property.</typeparam>
/// <param name="newValue">The new value.</param>
public delegate void PropertyUpdatedDelegate<in TProperty>(TProperty newValue);
