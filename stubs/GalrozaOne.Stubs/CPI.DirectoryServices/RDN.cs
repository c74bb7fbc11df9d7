// Stand-in for CPI.DirectoryServices' RDN (not served by a package registry): one relative
// distinguished name, made of one or more type=value components.
namespace CPI.DirectoryServices;

public sealed class RDN
{
    public RDN(IEnumerable<RDNComponent> components) => Components = components.ToArray();

    /// <summary>Components, in the order of the text (several when joined by '+').</summary>
    public IReadOnlyList<RDNComponent> Components { get; }

    public override string ToString() => string.Join("+", Components);
}
