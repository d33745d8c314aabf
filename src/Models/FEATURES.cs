using ABLEWeb.Enums;

namespace ABLEWeb.Models
{
    /// <summary>
    /// Whether an ABLE 3 organisation has one feature enabled.
    /// </summary>
    public class ABLE3FeatureConfiguration
    {
        public ABLE3Feature Type { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Whether an ABLE 4 organisation has one feature enabled.
    /// </summary>
    public class ABLE4FeatureConfiguration
    {
        public ABLE4Feature Type { get; set; }
        public bool Enabled { get; set; }
    }
}
