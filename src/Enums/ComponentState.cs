/*
 * Load state of a component; Loading is zero, so it is the default.
 */
namespace ABLEWeb.Enums
{
    public enum ComponentState
    {
        Loading,
        Loaded,
        Failed
    }
}
