/*
 * Turns a base64url-encoded route value into an absolute HTTP or HTTPS address for the page and
 * rejects anything else. An optional title comes from the "t" query parameter.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages;

public partial class External
{
    /// <summary>
    /// A URL encoding to use for base 64 decoding.
    /// </summary>
    public static readonly Encoding UrlEncoding = Encoding.UTF8;

    /// <summary>
    /// The global query parameter for setting the title of the page.
    /// </summary>
    public const string TitleQueryParameter = "t";

    private string? Url;

    [Parameter]
    [SupplyParameterFromQuery(Name = TitleQueryParameter)]
    public string? Title { get; set; }

    [Parameter]
    public string? UrlBase64 { get; set; }

    private void Initialize()
    {
        if (string.IsNullOrWhiteSpace(UrlBase64))
        {
            throw new NullEmptyWhiteSpaceException(nameof(UrlBase64));
        }

        // Base64UrlDecode uses the URL-safe alphabet ('-' and '_') and accepts input without
        // padding. Malformed input throws FormatException.
        byte[] urlBytes = WebEncoders.Base64UrlDecode(UrlBase64);
        string url = UrlEncoding.GetString(urlBytes);

        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            throw new ArgumentException("The URL must be an absolute HTTP or HTTPS URL.", nameof(UrlBase64));
        }

        // AbsoluteUri gives the escaped, normalised form, so Url can differ in case or escaping
        // from the decoded text.
        Url = uri.AbsoluteUri;
    }
}
