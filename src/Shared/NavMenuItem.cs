/*
 * Base component for navigation menu entries: image, title, alt text and a collapsed flag supplied
 * by an ancestor's cascading value.
 */
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared;

public abstract class NavMenuItem : ComponentBase
{
        [CascadingParameter]
        public bool NavMenuCollapsed { get; set; }
        
        [Parameter] 
        public string Image { get; set; }

        [Parameter] 
        public string Title { get; set; }

        [Parameter] 
        public string AltText { get; set; }
}
