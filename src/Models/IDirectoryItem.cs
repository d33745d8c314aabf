/*
 * Shape of a directory entry: its contact details, its VisibleTo list and its extra fields.
 * Because it is internal, it is implemented only inside this assembly.
 */
using System.Collections.Generic;

namespace ABLEWeb.Models
{
    internal interface IDirectoryItem
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Role { get; set; }
        public string Link { get; set; }
        public string Office { get; set; }
        public string Department { get; set; }
        public string Topic { get; set; }
        public IEnumerable<string> VisibleTo { get; set; }
        /// <summary>
        /// Each extra key holds a list, so one field can carry several values.
        /// </summary>
        public IDictionary<string, List<DirectoryExtraFieldValue>> Extras { get; set; }
        public string Description { get; set; }
        public bool Internal { get; set; }
    }
}
