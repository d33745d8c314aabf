namespace ABLEWeb.Exceptions
{
    /// <summary>
    /// Thrown when a component is asked to act on data it has not loaded, or loaded inconsistently.
    /// </summary>
    public class InvalidComponentStateException : Exception
    {
        public InvalidComponentStateException() : base("The component is in an invalid state.")
        {
        }
    }
}
