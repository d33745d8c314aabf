/*
 * Renders a collapsible card that lists the pages of a course's first module as a column of dots
 * with titles, with the current page drawn as a filled circle. The list can be narrowed by role.
 * Each other dot is enabled or disabled from the course's navigation style and the recorded
 * progress. Clicking an enabled dot sets CurrentPage and raises CurrentPageChanged, so a parent
 * can bind to the current page. Collapsing only flips local state, which narrows the card and
 * hides the titles.
 */
using ABLEWeb.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ABLEWeb.Pages.MyCourses.Components;

public class CourseProgressionCard : ComponentBase
{
    [Parameter, EditorRequired] public Course? Course { get; set; }
    [Parameter] public CourseModuleProgressItem? Progress { get; set; }
    [Parameter] public CoursePage? CurrentPage { get; set; }
    [Parameter] public EventCallback<CoursePage> CurrentPageChanged { get; set; }
    [Parameter] public string? Role { get; set; }
    /// <summary>
    /// Held in the component rather than passed as a parameter. It survives re-renders from the
    /// parent, and each new instance starts expanded.
    /// </summary>
    private bool Collapsed = false;

    /// <summary>
    /// Only the first module is ever shown. A course with no modules makes First throw.
    /// </summary>
    private CourseModule Module => Course!.Modules.First();

    // e.g. Course page 5 of 9 might be displayed as page 3 of 7 if the role restricts visibility of some pages
    private IList<CoursePage> Pages
    {
        // Rebuilt as a new list on every access. A blank or whitespace Role shows every page of
        // the module; any other value is filtered through GetPagesForRole.
        get
        {
            var pages = string.IsNullOrWhiteSpace(Role)
                ? Module.Pages
                : Module.GetPagesForRole(Role);
            return pages.ToList();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var textToggleClass = Collapsed ? "toggle-hide-course-text" : "toggle-show-course-text";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Collapsed ? "col-md-2 col-lg-2 col-xl-1" : "col-md-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card " + (Collapsed ? "" : "course-prog-card-tablet") + " course-prog-card courseProgCollapse " + GetSizeClass());

        // header with course name and collapse/expand toggle
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-header border-0 bg-transparent");
        builder.AddAttribute(6, "style", "margin: 1rem 0 -1rem 0");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-md-12");
        builder.OpenElement(11, "h4");
        builder.AddAttribute(12, "class", textToggleClass);
        builder.AddContent(13, Course!.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col text-end");
        builder.OpenElement(16, "a");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSizeChange(!Collapsed)));
        builder.AddAttribute(18, "class", "btn border-0 w-100 " + (Collapsed ? string.Empty : "text-end"));
        builder.OpenElement(19, "img");
        builder.AddAttribute(20, "class", "prog-collapse-icon m-0");
        builder.AddAttribute(21, "src", "/images/menu-icons/course-toggle/" + (Collapsed ? "expand" : "collapse") + ".png");
        builder.AddAttribute(22, "alt", "collapse menu icon");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, "<hr>");

        // list of pages
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "card-body");
        builder.AddAttribute(26, "style", "overflow-y: auto");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "row");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "col");

        foreach (var page in Pages)
        {
            // The current page gets a filled circle instead of a button, so it can never be
            // clicked.
            var isCurrent = page == CurrentPage;

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "row");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "mb-3 " + (Collapsed ? "col-md-12" : "col-md-2") + " " + (Collapsed ? "text-center" : "text-start"));
            if (isCurrent)
            {
                builder.AddMarkupContent(35, "<span class=\"outer-course-prog-circle bg-main\"><span class=\"inner-course-prog-circle bg-main\"></span></span>");
            }
            else
            {
                builder.OpenElement(36, "input");
                builder.AddAttribute(37, "type", "button");
                builder.AddAttribute(38, "class", "course-prog-circle progCircleColor " + GetDotColourClass(page));
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandlePageChangeAsync(page)));
                // The dot is disabled when IsSelectable says the page cannot be reached yet. For
                // linear progressible courses this follows the completed pages.
                builder.AddAttribute(40, "disabled", !IsSelectable(page));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(41, "div");
            // When the card is collapsed, the title column is hidden with d-none and only the dots
            // remain.
            builder.AddAttribute(42, "class", "col mb-3 " + (Collapsed ? "d-none" : "col"));
            builder.OpenElement(43, "label");
            builder.AddAttribute(44, "class", "course-label " + textToggleClass);
            builder.AddAttribute(45, "style", isCurrent ? "font-weight:600" : "");
            builder.AddContent(46, page.Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Course must be set, otherwise this throws. A missing CurrentPage defaults to the first
    /// visible page, and Pages.First throws if the module, or its role-filtered view, has no pages.
    /// This default is stored locally and does not raise CurrentPageChanged.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Course == null)
        {
            throw new ArgumentNullException(nameof(Course));
        }
        
        if (CurrentPage == null)
        {
            // Initialise to 1st page in case user abandoned this course and then comes back again - they should see Page 1
            CurrentPage = Pages.First();
        }
    }

    private string GetSizeClass()
    {
        // Only collapsed size affects the minimum height, not expanded size, so that
        // all course progression menus are the same height when collapsed (taking the
        // minimum height of course with the biggest number of pages in it)
        return Collapsed
            ? "course-progress-collapsed"
            : string.Empty;
    }

    /// <summary>
    /// For progressible courses, a selectable dot gets the selected colour class and an
    /// unselectable one gets no extra class. Non-progressible courses colour every dot with
    /// bg-main.
    /// </summary>
    private string GetDotColourClass(CoursePage page)
    {
        if (Course!.IsProgressible()) 
        {
            return IsSelectable(page)
                ? "course-prog-circle-selected"
                : string.Empty;
        }
        
        // non-progressible which is for LITE courses and links to Observation Guide
        return "bg-main";
    }

    /// <summary>
    /// Indexes are taken in the visible list, so "previous page" means the previous page the role
    /// can see. Example: with visible pages A, B and C, current page A, and only A completed, B is
    /// selectable because A is done, while C is not, since B is incomplete, C is not current and C
    /// is not completed.
    /// </summary>
    private bool IsSelectable(CoursePage page)
    {
        if (Course!.IsProgressible())
        {
            var targetIndex = Pages.IndexOf(page);
            var currentIndex = Pages.IndexOf(CurrentPage!);

            // Progress must be set for a linear progressible course, because it is dereferenced
            // without a check. Any other navigation style leaves every page selectable.
            return Course.NavigationStyle switch
            {
                CourseNavigationStyle.Linear => 
                    // Select next available page
                    (targetIndex > 0 && Progress!.PageCompleted(Pages[targetIndex-1].Title))
                    || 
                    // Revisit current page
                    currentIndex == targetIndex
                    ||
                    // Revisit previous pages in linear order
                    Progress.PageCompleted(page.Title),
                
                _ => true
            };
        }

        // must be a non-progressible course e.g. privevio LITE courses and Observation Guide
        return true;
    }

    private void HandleSizeChange(bool collapse) => Collapsed = collapse;

    /// <summary>
    /// Clicking the current page does nothing. Otherwise the card updates its own CurrentPage
    /// first, so its highlight moves even when no parent handler is attached.
    /// </summary>
    private async Task HandlePageChangeAsync(CoursePage page)
    {
        if (page == CurrentPage)
        {
            return;
        }

        CurrentPage = page;
        
        if (CurrentPageChanged.HasDelegate)
        {
            await CurrentPageChanged.InvokeAsync(page);
        }
    }
}
