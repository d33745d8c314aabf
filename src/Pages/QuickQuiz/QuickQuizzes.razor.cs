/*
 * Renders the Quick Quizzes page inside PageTemplate, passing InitializeViewAsync as its
 * Initialization callback. The child content shows the carousel when it has items, then a card
 * that holds the courses four to a row. Each course becomes a QuickQuizCard whose click navigates
 * to that course's quiz page.
 */
using ABLEWeb.Models;
using ABLEWeb.Pages.QuickQuiz.Components;
using ABLEWeb.Shared;
using ABLEWeb.Shared.Components;
using MShortt.NET.Helpers.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace ABLEWeb.Pages.QuickQuiz
{
    public partial class QuickQuizzes
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            // Uses the group's name once FetchGroupNameAsync has found it, and "Quick Quizzes"
            // otherwise.
            builder.AddAttribute(1, "Heading", string.IsNullOrWhiteSpace(GroupName) ? GetTitle() : GroupName);
            builder.AddAttribute(2, "Initialization", EventCallback.Factory.Create(this, InitializeViewAsync));
            builder.AddAttribute(3, "NavEnabled", true);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildQuizList);
            builder.CloseComponent();
        }

        private void BuildQuizList(RenderTreeBuilder builder)
        {
            // Skipped while CarouselData is still null before initialization, and also when it
            // holds no items.
            if (CarouselData != null && CarouselData.Any())
            {
                builder.OpenComponent<Carousel>(5);
                builder.AddAttribute(6, "Data", CarouselData);
                builder.CloseComponent();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col d-flex flex-column");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "card flex-grow-1");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-body");
            builder.AddMarkupContent(15, "<div class=\"row\"><div class=\"col\"><h4 class=\"navText mb-4\">All Quick Quizzes</h4></div></div>");

            // Show the quizzes four to a row.
            var rows = Items?.Chunk(4);

            // When Items is null, rows is null as well, and either way this test chooses between
            // the empty message and the rows; with 10 courses, Chunk gives rows of 4, 4 and 2.
            if (rows.IsNullOrEmpty())
            {
                builder.AddMarkupContent(16, "<div class=\"row\"><div class=\"col\"><h5>No quizzes could be found.</h5></div></div>");
            }
            else
            {
                // The same sequence numbers, 17 to 27, repeat for every row and card, which is the
                // usual way to number frames built inside a loop.
                foreach (var row in rows)
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "row");
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "col");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "row h-50");

                    foreach (var course in row)
                    {
                        // Declared inside the loop, so each card's click callback captures its own
                        // URL.
                        var url = QuickQuiz.GetUrl(course, null);

                        builder.OpenComponent<QuickQuizCard>(23);
                        builder.AddAttribute(24, "Name", course.Name);
                        builder.AddAttribute(25, "Color", course.Color);
                        builder.AddAttribute(26, "BackgroundImage", course.BackgroundImage);
                        builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create(this, () => NavigationManager.NavigateTo(url)));
                        builder.CloseComponent();
                    }

                    // Closes the inner row, the column and the outer row opened for this chunk.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // Closes card-body, card, column and the outer row, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
