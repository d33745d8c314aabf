namespace ABLEWeb.Events
{
    /// <summary>
    /// App-wide notice that the user's profile (current organisation and role) has changed.
    /// </summary>
    public static class UserEvent
    {
        public static event EventHandler? UserProfileChanged;

        public static void RaiseUserProfileChanged(object sender)
        {
            UserProfileChanged?.Invoke(sender, EventArgs.Empty);
        }
    }
}
