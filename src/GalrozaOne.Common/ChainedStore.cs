/// <summary>
/// Lookup table reading from a first table, then from a second one.
/// </summary>
internal sealed class ChainedStore : ILookupTable
{
    private readonly ILookupTable first;
    private readonly ILookupTable second;

    public ChainedStore(ILookupTable first, ILookupTable second)
    {
        this.first = first;
        this.second = second;
    }

    /// <summary>
    /// Gets the count of both tables.
    /// </summary>
    public int GetCount() => first.GetCount() + second.GetCount();

    /// <summary>
    /// Gets the value at the specified index, going on in the second table past the first one.
    /// </summary>
    public string this[int index]
    {
        get
        {
            // Indexes below the first table's count read from it; higher ones are shifted down by
            // that count, so with counts 3 and 2, index 4 reads the second table at 1.
            if (index < first.GetCount())
                return first[index];
            return second[index - first.GetCount()];
        }
    }
}
