using ABLEWeb.Common.Enums;
using ABLEWeb.JsonConverters;
using System.Text.Json.Serialization;

namespace ABLEWeb.Common.Models
{
    /// <summary>
    /// Per-domain configuration of the web app, read from the AzureFunctions client.
    /// </summary>
    public class DomainConfigurationProfile
    {
        public OrganisationDropdownsConfiguration? OrganisationDropdowns { get; set; }
        public SplashScreensConfiguration? SplashScreens { get; set; }
        public bool DisableBellIcon { get; set; }
    }

    /// <summary>
    /// Narrows the splash pages' organisation dropdown; every null member means no restriction.
    /// </summary>
    public class OrganisationDropdownsConfiguration
    {
        [JsonConverter(typeof(EnumJsonConverter))]
        public enum ClientTypeOption
        {
            Private,
            Public
        }

        public ABLEVersion? ABLEVersion { get; set; }
        public ClientTypeOption? ClientType { get; set; }
        public string? Organisation { get; set; }
    }

    /// <summary>
    /// Images of the splash (login) layout.
    /// </summary>
    public class SplashScreensConfiguration
    {
        public string? LogoUrl { get; set; }
        public string? FooterImageUrl { get; set; }
    }
}
