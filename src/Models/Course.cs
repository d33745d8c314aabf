using ABLEWeb.JsonConverters;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>
    /// Linear or Free navigation through course content, serialised through EnumJsonConverter.
    /// </summary>
    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseNavigationStyle
    {
        Linear,
        Free
    }

    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseProgressStyle
    {
        Mandatory,
        None
    }

    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CourseTestType
    {
        /// <summary>
        /// Display names differ from member names: Digital shows as "Test" and Confidence as
        /// "Quiz".
        /// </summary>
        [Display(Name = "Test")]
        Digital,
        [Display(Name = "Quiz")]
        Confidence
    }
}
