using ABLEWeb.Common.Enums;
using ABLEWeb.Enums;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace ABLEWeb.Pages
{
    /// <summary>
    /// A page which requires access to one or more featurepacks.
    /// </summary>
    public abstract class FeaturePage : ComponentBase
    {
        /// <summary>
        /// The ABLE versions that this page is applicable to.
        /// </summary>
        protected IReadOnlyList<ABLEVersion> SupportedABLEVersions { get; set; }

        /// <summary>
        /// The ABLE 3 featurepacks that the user requires access to in order to view this page.
        /// </summary>
        protected IReadOnlyList<ABLE3Feature> RequiredABLE3Features { get; set; }

        /// <summary>
        /// The ABLE 4 featurepacks that the user requires access to in order to view this page.
        /// </summary>
        protected IReadOnlyList<ABLE4Feature> RequiredABLE4Features { get; set; }
    }
}
