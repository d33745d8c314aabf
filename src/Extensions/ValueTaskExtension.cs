namespace ABLEWeb.Extensions
{
    public static class ValueTaskExtension
    {
        /// <summary>
        /// Gives a task that completes when every one of the value tasks has completed.
        /// </summary>
        public static Task WhenAll(this IEnumerable<ValueTask> tasks)
        {
            return Task.WhenAll(tasks.Select(x => x.AsTask()));
        }
    }
}
