/*
 * Gets, sets and clears a domain preset held as a string code, each with optional cancellation.
 */
namespace ABLEWeb.Services;

public interface IPresetService
{
    Task<string> GetDomainPresetAsync(CancellationToken cancellationToken = default);
    Task SetDomainPresetAsync(string domainCode, CancellationToken cancellationToken = default);
    Task ClearDomainPresetAsync(CancellationToken cancellationToken = default);
}
