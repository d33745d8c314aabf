/*
 * Describes one resource card, with its title and link fixed at construction and its image and
 * sort order editable afterwards.
 */
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Pages.Resources
{
    public class Resource
    {
        public string Title { get; }

        public string? Image { get; set; }

        public string Link { get; }

        public uint Order { get; set; }


        public Resource(string title, string link, string? image = null, uint order = 0)
        {
            // Title and link must contain non-whitespace text; otherwise construction throws an
            // exception naming the bad argument.
            Title = !string.IsNullOrWhiteSpace(title) ? title : throw new NullEmptyWhiteSpaceException(nameof(title));
            Link = !string.IsNullOrWhiteSpace(link) ? link : throw new NullEmptyWhiteSpaceException(nameof(link));
            Image = image;
            Order = order;
        }
    }
}
