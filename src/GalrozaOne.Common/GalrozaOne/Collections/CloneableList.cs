/*
 * Clone builds a new list holding the same elements, not copies of them.
 */
namespace GalrozaOne.Collections;

public partial class CloneableList<T> : List<T>, ICloneable
{
    public CloneableList<T> Clone() => new(this);
    object ICloneable.Clone() => Clone();
}
