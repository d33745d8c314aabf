namespace ABLEWeb.Exceptions
{
    /// <summary>
    /// Thrown when an action needs a signed-in user but no tokens or user id are stored.
    /// </summary>
    public class NoLoginException : Exception
    {
        public NoLoginException() : base("No user is signed in.")
        {
        }
    }
}
