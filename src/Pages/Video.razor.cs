/*
 * Embeds a video from YouTube, Vimeo or Dailymotion, chosen by the platform and video id in the
 * route, and builds links to this page. GetUrl writes the platform's enum name into the path, and
 * Initialize parses it back case-insensitively before GetEmbedLink picks the embed address.
 */
using System.Net;
using ABLEWeb.Enums;
using ABLEWeb.Helpers;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages;

public partial class Video
{
    /// <summary>
    /// The global query parameter for setting the title of the page.
    /// </summary>
    public const string TitleQueryParameter = "t";

    private VideoPlatform ParsedPlatform;

    [Parameter]
    public string? Platform { get; set; }

    [Parameter]
    public string? VideoId { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = TitleQueryParameter)]
    public string? Title { get; set; }

    private void Initialize()
    {
        if (string.IsNullOrWhiteSpace(Platform))
        {
            throw new NullEmptyWhiteSpaceException(nameof(Platform));
        }

        if (string.IsNullOrWhiteSpace(VideoId))
        {
            throw new NullEmptyWhiteSpaceException(nameof(VideoId));
        }

        ParsedPlatform = EnumHelper.ParseCaseInsensitive<VideoPlatform>(Platform);
    }

    /// <summary>
    /// This reads ParsedPlatform, so Initialize must have run first.
    /// </summary>
    private string GetEmbedLink() => ParsedPlatform switch
    {
        VideoPlatform.YouTube => $"https://www.youtube.com/embed/{VideoId}?rel=0",
        VideoPlatform.Vimeo => $"https://player.vimeo.com/video/{VideoId}?transparent=0",
        VideoPlatform.Dailymotion => $"https://www.dailymotion.com/embed/video/{VideoId}",
        _ => throw new InvalidOperationException($"{nameof(VideoPlatform)} \"{ParsedPlatform}\" is not supported.")
    };

    public static string GetUrl(VideoPlatform platform, string videoId, string? title = null)
    {
        // This needs to be URL encoded, as the value is put in the URL's query string.
        string titleQueryParameter = string.IsNullOrWhiteSpace(title) ? string.Empty : $"?{TitleQueryParameter}={WebUtility.UrlEncode(title)}";

        return $"/video/{platform}/{videoId}{titleQueryParameter}";
    }
}
