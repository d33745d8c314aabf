namespace ABLEWeb.Extensions
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Whether the source holds every one of the values.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> source, IEnumerable<T> values)
        {
            return values.All(x => Enumerable.Contains(source, x));
        }
    }
}
