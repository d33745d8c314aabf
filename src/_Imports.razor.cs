namespace ABLEWeb
{
    using Microsoft.AspNetCore.Components;

    /// <summary>
    /// Empty partial base that the framework pairs with _Imports.razor; it holds no members of its
    /// own.
    /// </summary>
    public partial class _Imports
    {
    }
}
