// Stand-in for Blazored.Modal's ModalParameters: the parameters handed to the component a modal shows.
namespace Blazored.Modal;

/// <summary>
/// Parameter names and values for the shown component; each name must be one of its [Parameter]s.
/// </summary>
public class ModalParameters
{
    internal Dictionary<string, object> Parameters { get; } = new();

    public void Add(string parameterName, object value)
    {
        Parameters[parameterName] = value;
    }
}
