using ABLEWeb.JsonConverters;
using System.Text.Json.Serialization;

namespace ABLEWeb.Common.Enums
{
    /// <summary>
    /// The ABLE system an organisation runs on; the member name is also the name of its web API
    /// client, and ABLE3 is the default.
    /// </summary>
    [JsonConverter(typeof(EnumJsonConverter))]
    public enum ABLEVersion
    {
        ABLE3,
        ABLE4
    }
}
