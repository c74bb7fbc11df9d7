/*
 * Constructors of the list: an empty one, and one filled from the given items through the base
 * constructor.
 */
using System.Collections.Generic;

namespace GalrozaOne.Collections;

public partial class CloneableList<T>
{
    public CloneableList()
    {
    }

    public CloneableList(IEnumerable<T> items)
        : base(items)
    {
    }
}
