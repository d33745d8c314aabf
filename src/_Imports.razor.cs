namespace ABLEWeb
{
    using Microsoft.AspNetCore.Components;

    /// <summary>
    /// Empty other half of the class that the framework builds from _Imports.razor; it holds no
    /// members of its own.
    /// </summary>
    public partial class _Imports
    {
    }
}
