/*
 * Immutable pair of access and refresh token strings, built during JSON deserialisation through
 * the marked constructor, with value equality over both tokens.
 */
using MShortt.NET.Helpers.Exceptions;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    public readonly struct AuthTokens: IEquatable<AuthTokens>
    {
        public string AccessToken { get; }
        public string RefreshToken { get; }

        [JsonConstructor]
        public AuthTokens(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// Two pairs are equal only when both tokens match exactly, by ordinal, case-sensitive
        /// string comparison.
        /// </summary>
        public bool Equals(AuthTokens other)
        {
            return this.AccessToken == other.AccessToken &&
                this.RefreshToken == other.RefreshToken;
        }
    }
}
