/*
 * Keeps a single domain-code preset as plain text in browser local storage under one key, with
 * get, set and clear operations.
 */
using Blazored.LocalStorage;
using System.Threading;
using System.Threading.Tasks;

namespace ABLEWeb.Services
{
    public class PresetService : IPresetService
    {
        private const string DomainPresetStorageKey = "selectedDomain";

        private readonly ILocalStorageService LocalStorageService;

        public PresetService(ILocalStorageService localStorageService)
        {
            this.LocalStorageService = localStorageService;
        }

        /// <summary>
        /// Returns the stored text unchanged, including the empty string written for a null preset.
        /// </summary>
        public async Task<string> GetDomainPresetAsync(CancellationToken cancellationToken = default)
            => await this.LocalStorageService.GetItemAsStringAsync(DomainPresetStorageKey, cancellationToken);

        /// <summary>
        /// A null code is stored as an empty string, so the key still exists afterwards; only
        /// ClearDomainPresetAsync removes it.
        /// </summary>
        public async Task SetDomainPresetAsync(string domainCode, CancellationToken cancellationToken = default)
            => await this.LocalStorageService.SetItemAsStringAsync(DomainPresetStorageKey, domainCode ?? string.Empty, cancellationToken);

        public async Task ClearDomainPresetAsync(CancellationToken cancellationToken = default)
            => await this.LocalStorageService.RemoveItemAsync(DomainPresetStorageKey, cancellationToken);
    }
}
