// Stand-in for MShortt.NET.Helpers' NullEmptyWhiteSpaceException.
namespace MShortt.NET.Helpers.Exceptions;

/// <summary>
/// Thrown when a value is null, empty or only white space.
/// </summary>
public class NullEmptyWhiteSpaceException : ArgumentException
{
    public NullEmptyWhiteSpaceException(string? paramName) : base("Cannot be null, empty or white space.", paramName)
    {
    }
}
