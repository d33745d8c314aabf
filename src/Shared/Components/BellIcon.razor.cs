/*
 * Shows a bell button with a badge counting the unread notifications loaded once at start-up, and
 * a drop-down list that the button toggles. Opening a notification marks it read on the server,
 * drops it from the local list, closes the drop-down and then follows its payload: a Path that
 * names an app page navigates inside the app; otherwise a non-blank Link opens in a new tab.
 * Notifications and Open are the only state, and every handler changes them before Blazor
 * re-renders.
 */
using ABLEWeb.Models;
using ABLEWeb.Pages;
using ABLEWeb.Pages.DigitalTest;
using ABLEWeb.Pages.MyCourses;
using ABLEWeb.Pages.QuickQuiz;
using ABLEWeb.Services;
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static ABLEWeb.Constants.PushNotificationConstants;

namespace ABLEWeb.Shared.Components;

/// <summary>
/// A bell with the number of the role's unread notifications; it opens the list of them, and
/// opening one marks it seen and goes where its payload points.
/// </summary>
public class BellIcon : ComponentBase
{
    [Inject]
    private IPushNotificationService PushNotificationService { get; set; }

    [Inject]
    private IJSHelperService JSHelperService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Starts empty so the first render, before OnInitializedAsync finishes, shows no badge and an
    /// empty list.
    /// </summary>
    private List<PushNotificationPreview> Notifications = new();

    /// <summary>
    /// Toggled by the bell and set false after a notification is opened.
    /// </summary>
    private bool Open;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bell-icon position-relative d-inline-block");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "btn position-relative");
        builder.AddAttribute(5, "title", "Notifications");
        // Only flips Open; the event callback makes Blazor re-render with the list shown or
        // hidden.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open = !Open));
        builder.AddMarkupContent(7, "<i class=\"fa fa-bell\"></i>");
        // The badge is omitted at zero rather than showing "0".
        if (Notifications.Count > 0)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "position-absolute top-0 start-100 translate-middle badge rounded-pill bg-danger");
            builder.AddContent(10, Notifications.Count);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Open)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "dropdown-menu dropdown-menu-end show text-start");
            if (Notifications.Count == 0)
            {
                builder.AddMarkupContent(13, "<span class=\"dropdown-item-text\">No new notifications</span>");
            }
            // Each iteration has its own notification variable, so each button's lambda opens its
            // own item.
            foreach (PushNotificationPreview notification in Notifications)
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "dropdown-item text-wrap");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNotificationAsync(notification)));
                builder.OpenElement(18, "b");
                builder.AddContent(19, notification.Title);
                builder.CloseElement();
                builder.OpenElement(20, "div");
                builder.AddContent(21, notification.Body);
                builder.CloseElement();
                builder.OpenElement(22, "small");
                // "g" gives the short date and time in the current culture, after converting to
                // local time.
                builder.AddContent(23, notification.ProcessedTime.ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The list is loaded once per component instance; opening notifications later only
            // removes them locally and never reloads.
            Notifications = (await PushNotificationService.GetUnreadPushNotificationsAsync()).ToList();
        }
        catch
        {
            // A failed call leaves the bell with no notifications; the page shows its own error.
        }
    }

    private async Task OpenNotificationAsync(PushNotificationPreview notification)
    {
        // Marked read on the server first; if this call throws, the item stays in the list and no
        // navigation happens.
        await PushNotificationService.MarkPushNotificationsReadAsync(new MarkPushNotificationsReadDto { Ids = new[] { notification.Id } });
        // Removes the same object the button was built from, matched by reference unless the type
        // overrides Equals.
        Notifications.Remove(notification);
        Open = false;

        // Only an ABLE4PushNotificationPreview carries a payload; any other preview, or one with a
        // null payload, uses an empty dictionary, so it is just marked read with nowhere to go.
        IReadOnlyDictionary<string, string> payload = (notification as ABLE4PushNotificationPreview)?.Payload?.AsReadOnly() ?? ReadOnlyDictionary<string, string>.Empty;
        string? code = payload.GetValueOrDefault(PayloadKeys.Code);
        string? courseCode = payload.GetValueOrDefault(PayloadKeys.CourseCode);
        // Paths that name a page of the app go there; the others (videos, social media, alerts)
        // open their link, if they have one, in a new tab.
        string? url = payload.GetValueOrDefault(PayloadKeys.Path) switch
        {
            Paths.Shared.NewsArticle => $"latestnews/{code}",
            Paths.Shared.NewsAndUpdates => "latestnews",
            Paths.Shared.ContactDirectory => "directories/Contact",
            Paths.Shared.Survey => "surveys",
            Paths.Shared.SafetyCentre => "onlinesafetynews",
            Paths.Shared.CoursePage => CourseContent.GetUrl(courseCode, code),
            Paths.Shared.CourseMenu => MyCourses.GetUrl(payload.GetValueOrDefault(PayloadKeys.CourseGroup)),
            Paths.Shared.DigitalTest => DigitalTest.GetUrl(courseCode, false, code),
            Paths.Shared.QuickQuiz => QuickQuiz.GetUrl(courseCode, code),
            _ => null
        };

        // An app URL takes priority; the Link is only tried when the Path is missing or unknown.
        if (url != null)
        {
            NavigationManager.NavigateTo(url);
        }
        else if (payload.TryGetValue(PayloadKeys.Link, out string? link) && !string.IsNullOrWhiteSpace(link))
        {
            await JSHelperService.NavigateToAbsoluteUrlAsync(link, true);
        }
    }
}
