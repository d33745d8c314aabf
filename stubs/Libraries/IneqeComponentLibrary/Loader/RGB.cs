// Stand-in for IneqeComponentLibrary's RGB: a colour, used as IneqeLoader's background.
namespace IneqeComponentLibrary.Loader;

/// <summary>
/// A colour given by its red, green and blue parts, 0 to 255.
/// </summary>
public class RGB
{
    private readonly int Red;
    private readonly int Green;
    private readonly int Blue;

    public RGB(int red, int green, int blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    /// <summary>
    /// The CSS form, such as "rgb(255, 255, 255)".
    /// </summary>
    public override string ToString() => $"rgb({Red}, {Green}, {Blue})";
}
