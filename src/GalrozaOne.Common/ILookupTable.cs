/// <summary>
/// Internal indexed table of strings, with its count from GetCount.
/// </summary>
internal interface ILookupTable
{
    int GetCount();

    string this[int index] { get; }
}
