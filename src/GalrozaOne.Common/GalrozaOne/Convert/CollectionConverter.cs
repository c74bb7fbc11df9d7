using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using GalrozaOne.Collections;

namespace GalrozaOne.Convert
{
	/// <summary>
	/// Collection converter
	/// </summary>
	public static class CollectionConverter
	{
		/// <summary>
		/// Converts a collection to the specified type.
		/// Previous type must support <see cref="IEnumerable"/>
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="targetCollectionType">Type of the target collection.</param>
		/// <returns></returns>
		public static object ConvertCollection(this IEnumerable source, Type targetCollectionType)
		{
			var sourceCollectionType = source.GetType();

			// 1. if it's an array, easy one
			if (targetCollectionType.IsArray)
				return CreateArray(source, sourceCollectionType, targetCollectionType);

			// 2. try generic variants
			var targetGenericCollectionType =
				targetCollectionType.IsGenericType ? targetCollectionType.GetGenericTypeDefinition() : null;

			// Each check compares open generic definitions, so it matches only that exact
			// interface, not derived ones; a non-generic target gives null, which matches none.
			if (targetCollectionType.IsInterface)
			{
				var itemType = targetCollectionType.GetGenericArguments()[0];
				if (typeof(IDictionary<,>).IsAssignableFrom(targetGenericCollectionType))
					return CollectionFactory.CreateDictionary(source, itemType, targetCollectionType.GetGenericArguments()[1]);
				// Read-only dictionary targets also receive an immutable dictionary.
				if (typeof(IImmutableDictionary<,>).IsAssignableFrom(targetGenericCollectionType) || typeof(IReadOnlyDictionary<,>).IsAssignableFrom(targetGenericCollectionType))
					return CollectionFactory.CreateImmutableDictionary(source, itemType, targetCollectionType.GetGenericArguments()[1]);
				// Read-only and plain enumerable targets all receive an immutable array.
				if (typeof(IReadOnlyList<>).IsAssignableFrom(targetGenericCollectionType) || typeof(IReadOnlyCollection<>).IsAssignableFrom(targetGenericCollectionType) || typeof(IEnumerable<>).IsAssignableFrom(targetGenericCollectionType))
					return CollectionFactory.CreateImmutableArray(source, itemType);
				if (typeof(IList<>).IsAssignableFrom(targetGenericCollectionType) || typeof(ICollection<>).IsAssignableFrom(targetGenericCollectionType))
					return CollectionFactory.CreateList(source, itemType);
				// Any other interface, such as a set, is rejected here.
				throw new NotImplementedException();
			}
			// In other cases, we deduce that Target has a constructor with a simple IEnumerable<T>
			// should be a list, collection, queue...
			return CreateGeneric(source, targetCollectionType, targetGenericCollectionType);
		}

		/// <summary>
		/// An array source already assignable to the target type is returned as is, without copying;
		/// anything else is copied item by item into a new array of the target element type.
		/// </summary>
		private static object CreateArray(IEnumerable source, Type sourceCollectionType, Type targetCollectionType)
		{
			if (sourceCollectionType.IsArray && targetCollectionType.IsAssignableFrom(sourceCollectionType))
				return source;
			// Items are buffered first so the array length is known before it is created.
			var items = source.Cast<object>().ToArray();
			var array = Array.CreateInstance(targetCollectionType.GetElementType(), items.Length);
			for (var i = 0; i < items.Length; i++)
				array.SetValue(items[i], i);
			return array;
		}

		/// <summary>
		/// Known concrete generic types go to the factory; everything else relies on a constructor
		/// taking the source.
		/// </summary>
		private static object CreateGeneric(IEnumerable source, Type targetCollectionType, Type targetGenericCollectionType)
		{
			if (typeof(ImmutableArray<>).IsAssignableFrom(targetGenericCollectionType))
				return CollectionFactory.CreateImmutableArray(source, targetCollectionType.GetGenericArguments().Single());
			if (typeof(ImmutableList<>).IsAssignableFrom(targetGenericCollectionType))
				return CollectionFactory.CreateImmutableList(source, targetCollectionType.GetGenericArguments().Single());
			if (typeof(Dictionary<,>).IsAssignableFrom(targetGenericCollectionType))
				return CollectionFactory.CreateDictionary(source, targetCollectionType.GetGenericArguments()[0], targetCollectionType.GetGenericArguments()[1]);
			if (typeof(ImmutableDictionary<,>).IsAssignableFrom(targetGenericCollectionType))
				return CollectionFactory.CreateImmutableDictionary(source, targetCollectionType.GetGenericArguments()[0], targetCollectionType.GetGenericArguments()[1]);
			// let's hope the ctor exists
			return Activator.CreateInstance(targetCollectionType, source);
		}
	}
}
