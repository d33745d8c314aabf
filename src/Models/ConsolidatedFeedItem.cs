using ABLEWeb.JsonConverters;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>
    /// An item of an organisation's online safety feed: an RSS article or a YouTube video.
    /// </summary>
    public class ConsolidatedFeedItem
    {
        [JsonConverter(typeof(EnumJsonConverter))]
        public enum FeedTypeOption
        {
            Rss,
            YouTube
        }

        public string Title { get; set; }
        public string Link { get; set; }
        public string Thumbnail { get; set; }
        public DateTime PubDate { get; set; }
        public FeedTypeOption FeedType { get; set; }
    }
}
