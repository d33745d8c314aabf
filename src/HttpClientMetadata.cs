/*
 * Gathers the names of the HTTP clients and the constants for calling the web API. Each
 * ABLEVersion gets its own web API client name, while the other clients have fixed names.
 */
using ABLEWeb.Common.Enums;

namespace ABLEWeb
{
    public static class HttpClientMetadata
    {
        public static class WebApi
        {
            /// <summary>
            /// The name is the enum member's name. With no argument, it is the name of the
            /// zero-valued member, or 0 if no member has that value.
            /// </summary>
            public static string GetName(ABLEVersion ableVersion = default)
            {
                return ableVersion.ToString();
            }

            public static class RefreshTokens
            {
                public const string TokenHeader = "X-Refresh-Token";
                public const string EndpointPath = "/api/login/refresh";
            }

            public const string AuthorizationScheme = "Bearer";
        }

        public static class AzureFunctions
        {
            public const string Name = "AzureFunctions";
        }

        public static class General
        {
            public const string Name = "General";
        }
        public static class Self
        {
            public const string Name = "Self";
        }
    }
}
