using System;
using System.Collections.Generic;
using System.Linq;

public static class ListExtensions
{
    /// <summary>
    /// Shuffles the element order of the specified list.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        // The int Range excludes its maximum, so j is in [i, Count-1] and each slot draws from the
        // elements not yet placed.
        for (int i = 0; i < list.Count; i++)
            list.Swap(i, UnityEngine.Random.Range(i, list.Count));
    }

    /// <summary>
    /// Swaps the elements at the given indices in the specified list.
    /// </summary>
    public static void Swap<T>(this IList<T> list, int i, int j)
    {
        var elem = list[i];
        list[i] = list[j];
        list[j] = elem;
    }

    /// <summary>
    /// Returns a random element in the list.
    /// </summary>
    public static T Random<T>(this List<T> list)
    {
        // An empty list gives Range(0, 0) = 0, so the indexer throws.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Returns a random element in the list that fulfills the condition of the given predicate.
    /// </summary>
    public static T FindRandom<T>(this List<T> list, Predicate<T> predicate)
    {
        // No match leaves an empty list, which makes Random throw.
        var validElements = list.FindAll(predicate);
        return validElements.Random();
    }
}
