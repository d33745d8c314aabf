/*
 * Covers the account lifecycle: registration, logging in and out, token refresh, account deletion,
 * and a password reset split into a begin call and an execute call. Registration, log in and both
 * reset steps take the ABLEVersion explicitly. The other calls take none, and GetABLEVersionAsync
 * returns one.
 */
using ABLEWeb.Common.Enums;
using ABLEWeb.Models;
using System.Linq.Expressions;

namespace ABLEWeb.Services
{
    public interface IAuthService
    {
        Task DeleteAccountAsync(CancellationToken cancellationToken = default);
        Task RegisterAsync(RegistrationDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task LogInAsync(LoginAttemptDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task<bool> LoggedInAsync(CancellationToken cancellationToken = default);
        Task LogOutAsync(CancellationToken cancellationToken = default);
        Task RefreshAsync(CancellationToken cancellationToken = default);
        Task BeginResetPasswordAsync(BeginResetPasswordDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        Task ExecuteResetPasswordAsync(ExecuteResetPasswordDto details, ABLEVersion ableVersion, CancellationToken cancellationToken = default);
        /// <summary>
        /// The claim is chosen by an expression over a User member, so T is that member's type and
        /// the value must match it.
        /// </summary>
        Task SetClaimAsync<T>(Expression<Func<User, T>> claim, T value, CancellationToken cancellationToken = default);
        Task<T> GetClaimAsync<T>(Expression<Func<User, T>> claim, CancellationToken cancellationToken = default);
        Task<ABLEVersion> GetABLEVersionAsync(CancellationToken cancellationToken = default);
        Task<AuthTokens> GetTokensAsync(CancellationToken cancellationToken = default);
    }
}
