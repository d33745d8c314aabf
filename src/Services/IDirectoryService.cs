/*
 * Reads a directory's items, its styling, and the directories a role may view, for each
 * organisation and ABLEVersion; directoryType may be null and parentCode is optional.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services
{
    public interface IDirectoryService
    {
        Task<IEnumerable<DirectoryItem>> GetDirectoryAsync(string organisationCode, DirectoryType? directoryType, string roleName, ABLEVersion ableVersion, string parentCode = null, CancellationToken cancellationToken = default);
        Task<DirectoryStyling> GetDirectoryStylingAsync(string organisationCode, DirectoryType? directoryType, string roleName, ABLEVersion ableVersion, string parentCode = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the other two methods, this one takes a role id rather than a role name.
        /// </summary>
        Task<IDictionary<string, string>> GetViewableDirectoriesByRoleIdAsync(string organisationCode, string roleId, ABLEVersion ableVersion, string parentCode = null, CancellationToken cancellationToken = default);
    }
}
