/*
 * Random pick and removal helpers for lists and sequences, using UnityEngine.Random for the index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ArraysExtensions
{
    public static T PeekRandomItem<T>(this List<T> list)
    {
        if (list.IsNullOrEmpty())
        {
            return default(T);
        }

        // The integer Range excludes its upper bound, so the index runs from 0 to Count minus 1.
        return list[Random.Range(0, list.Count)];
    }

    public static T PopRandomItem<T>(this List<T> list)
    {
        var item = list.PeekRandomItem();
        // Remove deletes the first equal element, which may sit at another index when values
        // repeat.
        list.Remove(item);
        return item;
    }

    public static bool IsNullOrEmpty<T>(this List<T> list)
    {
        return list == null || list.Count == 0;
    }

    public static T PeekRandomItem<T>(this IEnumerable<T> collection)
    {
        return collection.ElementAtOrDefault(Random.Range(0, collection.Count()));
    }
}
