/*
 * Renders an iframe whose src stays about:blank and pushes its content in through the JavaScript
 * helper after rendering. OnParametersSet requires a non-blank Id and a URL delegate. The Id is
 * how the helper finds the element. After each render, OnAfterRenderAsync asks GetContentUrl for
 * the current URL. It calls the helper only when that URL differs from the last one sent, so
 * unchanged content is not reloaded.
 */
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using MShortt.NET.Helpers.Exceptions;

namespace ABLEWeb.Shared.Components
{
	public class SourcelessIFrame : ComponentBase
	{
		[Inject] private IJSHelperService JavaScriptHelperService { get; set; }

		[Parameter, EditorRequired]
		public string Id { get; set; }

		[Parameter, EditorRequired]
		public Func<string> GetContentUrl { get; set; }

		[Parameter(CaptureUnmatchedValues = true)]
		public Dictionary<string, object> AdditionalAttributes { get; set; }

		private string CurrentContentUrl;


		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "iframe");
			builder.AddAttribute(1, "id", Id);
			// Content never comes from src; it is set by ReplaceIFrameContentAsync.
			builder.AddAttribute(2, "src", "about:blank");
			// Unmatched attributes, such as style or class, are passed straight through to the
			// iframe.
			builder.AddMultipleAttributes(3, AdditionalAttributes);
			builder.CloseElement();
		}

		protected override void OnParametersSet()
		{
			if (string.IsNullOrWhiteSpace(Id))
			{
				throw new NullEmptyWhiteSpaceException(nameof(Id));
			}
			if (GetContentUrl is null)
			{
				throw new ArgumentNullException(nameof(GetContentUrl));
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			string newContentUrl = GetContentUrl();
			// CurrentContentUrl is null before the first load, so the first render always loads.
			if (CurrentContentUrl is null || newContentUrl != CurrentContentUrl)
			{
				CurrentContentUrl = newContentUrl;
				await JavaScriptHelperService.ReplaceIFrameContentAsync(Id, CurrentContentUrl);
			}
		}
	}
}
