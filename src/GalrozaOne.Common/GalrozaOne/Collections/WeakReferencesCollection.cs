/*
 * Holds items through weak references, so being in the collection does not keep an item alive.
 * Enumeration runs over a snapshot list built by ToList, which also drops entries whose targets
 * have been collected. Add, Remove and ToList all lock the internal list, so a snapshot can be
 * enumerated while other threads add or remove items.
 */
using System.Collections;
using System.Collections.Generic;
using GalrozaOne.Utility;
namespace GalrozaOne.Collections
{
    public class WeakReferencesCollection<TItem> : IEnumerable<TItem>
    {
        private readonly IList<System.WeakReference> references = new List<System.WeakReference>();
        public IEnumerator<TItem> GetEnumerator()
        {
            return ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TItem item)
        {
            lock (references)
                references.Add(new System.WeakReference(item));
        }

        public void Remove(TItem item)
        {
            lock (references)
                references.RemoveAll(i => i.Target == (object)item);
        }

        public IList<TItem> ToList()
        {
            lock (references)
            {
                var result = new List<TItem>();

                int i;
                TItem value;
                // The index advances only when an entry is kept, because RemoveAt shifts the next
                // entry into slot i. For example, with targets [a, dead, b]: i=0 keeps a, i=1
                // removes dead, b moves to slot 1 and is kept, and the result is [a, b].
                for (i = 0; i < references.Count;)
                    if ((value = (TItem)references[i].Target) != null)
                    {
                        result.Add(value);
                        i++;
                    }
                    else
                        references.RemoveAt(i);

                return result;
            }
        }
    }
}
