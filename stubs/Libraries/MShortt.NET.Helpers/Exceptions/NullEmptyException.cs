// Stand-in for MShortt.NET.Helpers' NullEmptyException.
namespace MShortt.NET.Helpers.Exceptions;

/// <summary>
/// Thrown when a value is null or empty.
/// </summary>
public class NullEmptyException : ArgumentException
{
    public NullEmptyException(string? paramName) : base("Cannot be null or empty.", paramName)
    {
    }
}
