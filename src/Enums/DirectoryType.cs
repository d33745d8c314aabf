/*
 * Directory kinds, passed to IDirectoryService as nullable; Authority is zero and the default.
 */
namespace ABLEWeb.Enums
{
    public enum DirectoryType
    {
        Authority,
        Contact,
        Safeguarding,
        National
    }
}
