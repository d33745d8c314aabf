/*
 * Code-behind for a carousel component that checks its item list on each parameter update and
 * turns a click on an item into an action. A click goes to a caller-supplied callback registered
 * for that item's type, or else to a built-in handler. The built-in handler sends in-app pages
 * through NavigationManager and external URLs through the JS helper.
 */
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Pages.DigitalTest;
using ABLEWeb.Pages.MyCourses;
using ABLEWeb.Pages.QuickQuiz;
using ABLEWeb.Pages.Stories;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared.Components;

public partial class Carousel
{
	[Parameter]
	[EditorRequired]
	public IEnumerable<CarouselItem> Data { get; set; }

	[Parameter]
	public int? ItemChangeDelay { get; set; } = 5000;

	[Parameter]
	public IDictionary<CarouselItemType, EventCallback<CarouselItem>> InteractionIntercepts { get; set; }

	[Parameter]
	public string Width { get; set; } = "100%";

	[Parameter]
	public string Height { get; set; } = "35rem";

	[Inject]
	private NavigationManager NavigationManager { get; set; }

	[Inject]
	private IJSHelperService JsHelperService { get; set; }

	/// <summary>
	/// Runs on every parameter update and rejects a null or empty Data, so the markup always has at
	/// least one item to show.
	/// </summary>
	protected override void OnParametersSet()
	{
		if (Data is null)
		{
			throw new ArgumentNullException(nameof(Data));
		}

		if (Data.Count() == 0)
		{
			throw new ArgumentException("Must have at least one item.", nameof(Data));
		}
	}

	private async Task HandleInteractionAsync(CarouselItem item)
	{
		// A callback registered for the item's type fully replaces the default behaviour. With no
		// dictionary, or no entry for that type, the default handler runs.
		if (InteractionIntercepts is not null && InteractionIntercepts.ContainsKey(item.Metadata.Type))
		{
			await InteractionIntercepts[item.Metadata.Type].InvokeAsync(item);
		}
		else
		{
			await DefaultHandleInteractionAsync(item);
		}
	}

	/// <summary>
	/// Public, so an intercept callback can still fall back to the default. The item must be one of
	/// Data's items, as judged by the item type's equality.
	/// </summary>
	public async Task DefaultHandleInteractionAsync(CarouselItem item)
	{
		if (!Data.Contains(item))
		{
			throw new InvalidOperationException("The provided item does not exist in the carousel data.");
		}

		switch (item.Metadata.Type)
		{
			case CarouselItemType.ExternalUrl:
				// Any redirect type other than NewTab opens the URL in the current tab.
				bool openNewTab = item.Metadata.RedirectType is CarouselItemRedirectType.NewTab;
				await JsHelperService.NavigateToAbsoluteUrlAsync(item.Metadata.RedirectUrl, openNewTab);
				break;
			case CarouselItemType.Course:
				string courseUrl = CourseContent.GetUrl(item.Metadata.CourseCode, item.Metadata.ModuleCode);
				NavigationManager.NavigateTo(courseUrl);
				break;
			case CarouselItemType.CourseMenu:
				string courseMenuUrl = MyCourses.GetUrl(item.Metadata.CourseGroup);
				NavigationManager.NavigateTo(courseMenuUrl);
				break;
			case CarouselItemType.Story:
				string storyUrl = StoryChapters.GetUrl(item.Metadata.CourseCode);
				NavigationManager.NavigateTo(storyUrl);
				break;
			case CarouselItemType.QuickQuiz:
				string quickQuizUrl = QuickQuiz.GetUrl(item.Metadata.CourseCode, item.Metadata.ModuleCode);
				NavigationManager.NavigateTo(quickQuizUrl);
				break;
			case CarouselItemType.DigitalTest:
				string digitalTestUrl = DigitalTest.GetUrl(item.Metadata.CourseCode, false, item.Metadata.ModuleCode);
				NavigationManager.NavigateTo(digitalTestUrl);
				break;
			case CarouselItemType.OnlineSafetyNews:
				NavigationManager.NavigateTo("onlinesafetynews");
				break;
			// A type with no case here throws, so a new CarouselItemType needs either a case or an
			// intercept.
			default:
				throw new InvalidOperationException($"Carousel item type \"{item.Metadata.Type}\" is currently not supported.");
		}
	}

	private string GetFontStyling(CarouselItem item)
	{
		// A null or blank colour gives "color: inherit;", while "#fff" gives "color: #fff;".
		return $"color: {(string.IsNullOrWhiteSpace(item.FontColour) ? "inherit" : item.FontColour)};";
	}
}
