/*
 * Renders the shield spinner GIF as an img, using the given CSS class.
 */
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared.Components
{
	public class ShieldSpinner : ComponentBase
	{
		[Parameter]
		public string Class { get; set; }


		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "img");
			builder.AddAttribute(1, "src", "images/shield-spinner.gif");
			builder.AddAttribute(2, "class", Class);
			builder.CloseElement();
		}

		protected override void OnParametersSet()
		{
			// A null, empty or whitespace class falls back to the default styling class.
			if (string.IsNullOrWhiteSpace(Class))
			{
				Class = "shield-spinner-default";
			}
		}
	}
}
