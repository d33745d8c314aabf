using ABLEWeb.JsonConverters;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>
    /// Serialised through EnumJsonConverter, so renaming a member changes the JSON form it reads
    /// and writes.
    /// </summary>
    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CarouselItemType
    {
        ExternalUrl,
        Course,
        CourseMenu,
        QuickQuiz,
        DigitalTest,
        OnlineSafetyNews,
        Story
    }

    [JsonConverter(typeof(EnumJsonConverter))]
    public enum CarouselItemRedirectType
    {
        NewTab,
        SameTab
    }
}
