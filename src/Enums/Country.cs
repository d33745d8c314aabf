/*
 * Country values; England is zero and therefore the default value.
 */
namespace ABLEWeb.Enums
{
    public enum Country
    {
        England,
        Scotland,
        Wales,
        IOM,
        NI
    }
}
