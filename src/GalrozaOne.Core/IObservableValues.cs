/*
 * Contract for a non-generic view of a changing collection: count, element type, values and a
 * change event.
 */
using System;
using System.Collections;

internal interface IObservableValues
{
    int Count { get; }

    Type ElementType { get; }

    IEnumerable Values { get; }

    event EventHandler Changed;
}
