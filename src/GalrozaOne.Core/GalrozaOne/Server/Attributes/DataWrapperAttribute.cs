namespace GalrozaOne.Server.Attributes;

/// <summary>
/// Marks a Prilanix API whose calls may be balanced across any of the account's server nodes (the data is replicated
/// by the servers).
/// </summary>
[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
public sealed class DataWrapperAttribute : Attribute
{
}
