/*
 * Checks for and fetches stories, which are returned as Course models, for an organisation code
 * and ABLEVersion.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;

namespace ABLEWeb.Services;

public interface IStoryService
{
    /// <summary>
    /// The role is optional and defaults to null, here and in GetStoriesAsync, while GetStoryAsync
    /// takes no role.
    /// </summary>
    Task<bool> HasStoriesAsync(string organisationCode, ABLEVersion ableVersion, string role = null, CancellationToken cancellationToken = default);
    Task<Course> GetStoryAsync(string storyCode, string organisationCode, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
    Task<IEnumerable<Course>> GetStoriesAsync(string organisationCode, ABLEVersion ableVersion, string role = null, CancellationToken cancellationToken = default);
}
