/*
 * Base class for items linked both ways through internal previous and next references.
 */
namespace GalrozaOne.Collections
{
    public abstract class DequeItem
    {
        internal DequeItem previous;
        internal DequeItem next;
    }
}
