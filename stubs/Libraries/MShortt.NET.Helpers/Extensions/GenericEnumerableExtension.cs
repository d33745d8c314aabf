// Stand-in for MShortt.NET.Helpers' GenericEnumerableExtension: null-safe emptiness checks and small conversions of sequences.
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace MShortt.NET.Helpers.Extensions;

public static class GenericEnumerableExtension
{
    /// <summary>
    /// Whether source is null or has no items.
    /// </summary>
    public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? source)
    {
        return source is null || !source.Any();
    }

    /// <summary>
    /// Whether source is not null and has at least one item.
    /// </summary>
    public static bool IsNotNullAndHasAny<T>([NotNullWhen(true)] this IEnumerable<T>? source)
    {
        return source is not null && source.Any();
    }

    /// <summary>
    /// The index of the last item: the count less one, so -1 when empty.
    /// </summary>
    public static int GetFinalIndexNumber<T>(this IEnumerable<T> source)
    {
        return source.Count() - 1;
    }

    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
    {
        return new ObservableCollection<T>(source);
    }
}
