/// <summary>
/// Holds two values together (a version and what it was bound to).
/// </summary>
internal sealed class Pair4<T0, T1>
{
    private readonly T0 _first;
    private readonly T1 _second;

    public Pair4(T0 first, T1 second)
    {
        _first = first;
        _second = second;
    }

    public T0 GetFirst() => _first;

    public T1 GetSecond() => _second;
}
