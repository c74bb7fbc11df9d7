/// <summary>
/// Returns an array's first element, or T's default when it's empty; null throws.
/// </summary>
internal static class ArrayExtensions
{
    internal static T FirstOrDefault<T>(T[] values)
    {
        if (values is null)
            throw new System.ArgumentNullException();
        return (values.Length != 0 ? values[0] : default);
    }
}
