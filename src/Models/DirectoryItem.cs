using System.Collections.Generic;

namespace ABLEWeb.Models
{
    /// <summary>
    /// A single directory entry with its image.
    /// </summary>
    public class DirectoryItem : IDirectoryItem
    {
        public string Name { get; set; }
        public string? Image { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Role { get; set; }
        public string Link { get; set; }
        public string Office { get; set; }
        public string Department { get; set; }
        public string Topic { get; set; }
        public IEnumerable<string> VisibleTo { get; set; }
        public IDictionary<string, List<DirectoryExtraFieldValue>> Extras { get; set; }
        public string Description { get; set; }
        public bool Internal { get; set; }
    }

    /// <summary>
    /// One extra field value of a directory entry, e.g. Key "Office", Value "01234 567890".
    /// </summary>
    public class DirectoryExtraFieldValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
