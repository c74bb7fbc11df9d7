/*
 * Exposes exactly one item as a read-only, fixed-size list through both generic and non-generic
 * collection interfaces, all implemented explicitly, so callers reach them only through an
 * interface. Count is 1 on every interface, index 0 is the only valid index, and every mutating
 * member throws NotSupportedException. Enumeration uses a nested enumerator that yields the stored
 * item once.
 */
using System.Collections;

sealed class SingleItemList<T> :System.Collections.IEnumerable,System.Collections.ICollection,System.Collections.IList,System.Collections.Generic.IEnumerable<T>,System.Collections.Generic.IReadOnlyCollection<T>,System.Collections.Generic.IReadOnlyList<T>,System.Collections.Generic.ICollection<T>,System.Collections.Generic.IList<T>
{
    readonly T item;
    /// <summary>
    /// The item is stored as given; a null item is accepted and still counts as the single element.
    /// </summary>
    public SingleItemList(T item){this.item=item;}
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){return new SingleItemEnumerator(item);}
    int System.Collections.ICollection.Count {get {return 1;}}
    bool System.Collections.ICollection.IsSynchronized {get {return false;}}
    object System.Collections.ICollection.SyncRoot { get{return this;} }
    /// <summary>
    /// There is no bounds or type check here; Array.SetValue throws if index falls outside the
    /// array or the item does not fit its element type.
    /// </summary>
    void System.Collections.ICollection.CopyTo(System.Array array,int index){array.SetValue(item,index);}
    /// <summary>
    /// Any index other than 0, negative ones included, throws IndexOutOfRangeException; setting
    /// always throws.
    /// </summary>
    object System.Collections.IList.this[int index] { get{if(index == 0){return item;}throw new System.IndexOutOfRangeException();} set{throw new System.NotSupportedException();} }
    bool System.Collections.IList.IsFixedSize {get {return true;}}
    bool System.Collections.IList.IsReadOnly {get {return true;}}
    int System.Collections.IList.Add(object value) {throw new System.NotSupportedException();}
    void System.Collections.IList.Clear() {throw new System.NotSupportedException();}
    /// <summary>
    /// The cast to T throws when value is not a T, unlike the generic Contains, which takes a T
    /// directly.
    /// </summary>
    bool System.Collections.IList.Contains(object value){return System.Collections.Generic.EqualityComparer<T>.Default.Equals(item,(T)value);}
    int System.Collections.IList.IndexOf(object value){if(System.Collections.Generic.EqualityComparer<T>.Default.Equals(item,(T)value)){return 0;}return -1;}
    void System.Collections.IList.Insert(int index, object value) {throw new System.NotSupportedException();}
    void System.Collections.IList.Remove(object value) {throw new System.NotSupportedException();}
    void System.Collections.IList.RemoveAt(int index) {throw new System.NotSupportedException();}
    System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator(){return new SingleItemEnumerator(item);}
    int System.Collections.Generic.IReadOnlyCollection<T>.Count {get {return 1;}}
    T System.Collections.Generic.IReadOnlyList<T>.this[int index] { get{if(index == 0){return item;}throw new System.IndexOutOfRangeException();} }
    int System.Collections.Generic.ICollection<T>.Count {get {return 1;}}
    bool System.Collections.Generic.ICollection<T>.IsReadOnly {get {return true;}}
    void System.Collections.Generic.ICollection<T>.Add(T value) {throw new System.NotSupportedException();}
    void System.Collections.Generic.ICollection<T>.Clear() {throw new System.NotSupportedException();}
    bool System.Collections.Generic.ICollection<T>.Contains(T value){return System.Collections.Generic.EqualityComparer<T>.Default.Equals(item,value);}
    /// <summary>
    /// Only arrayIndex is written; the array indexer throws if it is out of range.
    /// </summary>
    void System.Collections.Generic.ICollection<T>.CopyTo(T[] array,int arrayIndex){array[arrayIndex]=item;}
    bool System.Collections.Generic.ICollection<T>.Remove(T value) {throw new System.NotSupportedException();}
    T System.Collections.Generic.IList<T>.this[int index] { get{if(index == 0){return item;}throw new System.IndexOutOfRangeException();} set{throw new System.NotSupportedException();} }
    int System.Collections.Generic.IList<T>.IndexOf(T value){if(System.Collections.Generic.EqualityComparer<T>.Default.Equals(item,value)){return 0;}return -1;}
    void System.Collections.Generic.IList<T>.Insert(int index, T value) {throw new System.NotSupportedException();}
    void System.Collections.Generic.IList<T>.RemoveAt(int index) {throw new System.NotSupportedException();}
    /// <summary>
    /// moved is false before the first MoveNext, so that call returns true and sets it; later calls
    /// return false until Reset clears it.
    /// </summary>
    sealed class SingleItemEnumerator: System.Collections.IEnumerator,System.Collections.Generic.IEnumerator<T>
    {
        readonly T item;
        bool moved;
        public SingleItemEnumerator(T item){this.item=item;}
        /// <summary>
        /// Current returns the item whatever the position, even before MoveNext or after the end.
        /// </summary>
        object System.Collections.IEnumerator.Current { get{return item;} }
        bool System.Collections.IEnumerator.MoveNext(){if(!moved){moved=true;return true;}return false;}
        void System.Collections.IEnumerator.Reset() {moved=false;}
        T System.Collections.Generic.IEnumerator<T>.Current { get{return item;} }
        void System.IDisposable.Dispose() {}
    }
}
