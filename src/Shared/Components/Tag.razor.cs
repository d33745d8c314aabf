/*
 * Renders an organisation tag as a block holding a thumbnail image and a bold name, with optional
 * extra CSS classes and a background colour taken from the data.
 */
using ABLEWeb.Models;
using ABLEWeb.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared.Components;

public class Tag : ComponentBase {
    /// <summary>
    /// Put on each element so that the component's isolated styles apply.
    /// </summary>
    private const string ScopeAttribute = "b-pao4ekg06w";
    private const string DefaultThumbnail = "images/tag-default-icon.png";

    [Parameter, EditorRequired]
    public OrganisationTag? Data { get; set; }

    [Parameter]
    public string? StyleClasses { get; set; }

    [Inject]
    private IAuthService AuthService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"organisation-tag bg-main {StyleClasses}");
        builder.AddAttribute(2, "style", GetBackgroundColourStyling());
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenElement(4, "img");
        // A null, empty or whitespace thumbnail falls back to the default icon; Data is non-null
        // here because OnParametersSet rejects null first.
        builder.AddAttribute(5, "src", string.IsNullOrWhiteSpace(Data!.Thumbnail) ? DefaultThumbnail : Data.Thumbnail);
        builder.AddAttribute(6, "class", "organisation-tag-thumbnail");
        builder.AddAttribute(7, ScopeAttribute);
        builder.CloseElement();

        builder.AddMarkupContent(8, "\n\n    ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "organisation-tag-name");
        builder.AddAttribute(11, ScopeAttribute);
        builder.OpenElement(12, "b");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, Data.Name);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet() {
        // Throwing here, before rendering, is what lets BuildRenderTree and
        // GetBackgroundColourStyling dereference Data without checks.
        if (Data is null) {
            throw new ArgumentNullException(nameof(Data));
        }
    }

    /// <summary>
    /// Returns an inline background-color from the tag's colour, or an empty style when the colour
    /// is blank, which leaves the bg-main class's styling in place.
    /// </summary>
    private string GetBackgroundColourStyling() {
        if (string.IsNullOrWhiteSpace(Data!.Colour) is false) {
            return $"background-color: {Data.Colour}";
        }

        return string.Empty;
    }
}
