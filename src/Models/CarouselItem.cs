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

    /// <summary>
    /// A carousel and its slides.
    /// </summary>
    public class CarouselData
    {
        public string Id { get; set; }
        public IEnumerable<CarouselItem> Items { get; set; }
    }

    /// <summary>
    /// One carousel slide; Metadata says what a click on it (or its button) opens.
    /// </summary>
    public class CarouselItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string BackgroundImageUrl { get; set; }
        public string? HeaderImageUrl { get; set; }
        public string? FontColour { get; set; }
        public CarouselItemButton? Button { get; set; }
        public CarouselItemMetadata Metadata { get; set; }

        /// <summary>
        /// A slide without a titled button is clickable as a whole instead.
        /// </summary>
        public bool HasValidButton()
        {
            return !string.IsNullOrWhiteSpace(Button?.Title);
        }
    }

    /// <summary>
    /// The button of a slide.
    /// </summary>
    public class CarouselItemButton
    {
        public string Title { get; set; }
        public string? BackgroundColour { get; set; }
    }

    /// <summary>
    /// The target of a slide: an external URL, or a course, module or course group.
    /// </summary>
    public class CarouselItemMetadata
    {
        public CarouselItemType Type { get; set; }
        public CarouselItemRedirectType? RedirectType { get; set; }
        public string? RedirectUrl { get; set; }
        public string? CourseCode { get; set; }
        public string? ModuleCode { get; set; }
        public string? CourseGroup { get; set; }
    }
}
