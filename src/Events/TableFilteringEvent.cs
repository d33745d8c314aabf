namespace ABLEWeb.Events
{
    /// <summary>
    /// App-wide request for table filters to go back to their defaults, e.g. before leaving a page.
    /// </summary>
    public static class TableFilteringEvent
    {
        public static event EventHandler? SetDefaultsForTableFilter;

        public static void OnSetDefaultsForTableFilter(object? sender)
        {
            SetDefaultsForTableFilter?.Invoke(sender, EventArgs.Empty);
        }
    }
}
