using ABLEWeb.Services;
using ABLEWeb.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ABLEWeb.Shared;
public class LoginLayout : LayoutComponentBase
{
    #region Properties
    [Inject]
    private IAzureFunctionsService AzureFunctionsService { get; set; }
    /// <summary>
    /// Splash-screen settings from the domain configuration. They are null until OnInitializedAsync
    /// completes and may stay null, so every read below uses ?. and a null value falls back to
    /// defaults.
    /// </summary>
    private Common.Models.SplashScreensConfiguration Configuration;
    #endregion
    #region Styles
    /// <summary>
    /// Emitted as a raw style block inside the layout's own output, so these rules apply only while
    /// this layout is mounted. As a raw string literal, its braces and quotes need no escaping.
    /// </summary>
    private const string Styles = """
<style>

    .blazored-modal {
        max-width: 530px !important;
    }

    #add-role-container {
        width: 30rem !important;
    }

    html, body {
        height: 100%;
    }

    p {
        font-weight: 600;
    }

    .labelStyle {
        font-weight: 600;
        color: #000000;
    }

    .loginSubmissionButton {
        font-size: 19px;
        border-radius: 10px;
    }

    .textboxCSS {
        width: 100%;
        height: 55px;
        border-radius: 10px !important;
        background-color: #f0f2f8 !important;
        font-size: medium;
        font-family: "Poppins", arial, sans-serif;
    }

    .blazored-typeahead {
        border: 3px solid #b0b1b4;
        border-radius: 10px;
        font-size: medium;
        font-weight: 400;
    }

    .blazored-typeahead.invalid {
        outline: none !important;
        border: 3px solid #b30000;
    }

    .blazored-typeahead.valid.modified {
        outline: none !important;
        border: 3px solid #b0b1b4 !important;
    }

    .blazored-typeahead__down-arrow {
        filter: contrast(0);
    }

    .blazored-typeahead__clear {
        color: #b0b1b4;
    }

    .splashContainer {
        height: 100vh;
        width: 100vw;
        display: flex;
        flex-direction:column;
        justify-content:center;
        align-items: center;
        padding-top: 40px;
        padding-bottom: 40px;
        background-color: #f4f6fc;
        text-align: center;
    }

    .ableLogin {
        width: 35rem;
        padding: 20px 20px 10px 20px;
        margin: auto;
        font-size: 19px;
        font-weight: 600;
        color: #000000;
        font-stretch: normal;
        font-style: normal;
        line-height: 30px;
        letter-spacing: normal;
    }

    .passwordReset {
        width: 25rem;
        padding: 30px;
        margin: auto;
    }

    #loginwrapper {
        display: flex;
    }

    #loginwrapper #logincontent-wrapper {
        background-color: #fff;
        width: 100%;
        overflow-x: hidden;
        overflow-y: hidden;
        border-radius: 10px;
        box-shadow: 5px 5px 8px 0 rgba(0, 0, 0, 0.16);
    }

    #loginwrapper #logincontent-wrapper #logincontent {
        flex: 1 0 auto;
    }

    #logincontent {
        max-height: 90vh;
        overflow-y: auto;
    }

    .logincontent {
        padding-top: 1.1rem;
    }

    .container, .container-fluid {
        padding-right: 1.5rem;
        padding-left: 1.5rem;
    }

    .btn-link {
        font-weight: 400;
        color: #00769e;
        text-decoration: none;
    }

    .btn-link:hover {
        color: #005e7e;
    }

    .footerImage {
        max-width: 100%;
        height: 11vh;
        float: right;
    }

    @media(max-width:769px) {
        .footerImage {
            height: 10vh;
        }
    }

    @media(max-width:680px) {
        .passwordReset {
            width: 25rem;
        }
    }

    @media(max-width:500px) {
        .ableLogin {
            width: 20rem;
        }

        .passwordReset {
            width: 18rem;
        }
    }

    @media(max-width:400px) {
        .ableLogin {
            width: 18rem;
        }
    }

    @media(max-width:375px) {
        .ableLogin {
            width: 16rem;
        }
    }

    @media(max-width:320px) {
        .passwordReset {
            width: 14rem;
            padding: 15px 0 0 0;
        }

        .ableLogin {
            width: 15rem;
            padding: 20px 0 0 0;
        }
    }

    .k-list-scroller {
        position: relative;
    }

    .validation-message, .error-message {
        color: #b30000;
        font-size: 1rem;
        text-align: left;
    }

    #blazor-error-ui-message {
        color: #1a4589;
    }

    .valid.modified:not([type=checkbox]) {
        outline: 1px solid transparent;
    }

    .valid.modified:not([type="checkbox"]), .invalid {
        outline: none;
        border: 2px solid;
        border-color: transparent;
    }

    .invalid {
        border-color: #b30000 !important;
    }

    /* blazor error modal */

    #blazor-error-ui {
        position: fixed;
        box-shadow: 0 0.125rem 1.125rem rgb(0 0 0 / 40%);
        overflow-y: hidden;
        display: block;
        display: none;
        margin: auto;
        top: 50%;
        left: 50%;
        transform: translate(-50%, -40%);
        max-width: 100vw;
        min-width: 50vw;
    }

    #blazor-error-ui .dismiss {
        cursor: pointer;
        position: absolute;
        right: 1rem;
        top: 1rem; 
    }

    .error-option {
        margin-top: 5rem;
        margin-bottom: 1.5rem;
    }

    .error-modal-header {
        font-size: 2.5rem;
    }

    #splash-logo {
        margin-top: 2rem;
        max-width: 80%;
        max-height: 4rem;
    }

    @media (max-width: 2560px) {
        #blazor-error-ui-message {
            margin-top: 1rem;
        }

        .error-option {
            margin-top: 2rem;
        }

        .error-modal-header {
            font-size: 3.5rem;
        }
    }

    @media (max-width: 1024px) {
        .error-option {
            margin-top: 2rem;
        }

        .error-modal-header {
            font-size: 1.5rem;
        }

        #blazor-error-ui {
            min-width: 60vw;
        }
    }

    @media(max-width: 768px) {
        #blazor-error-ui-message {
            margin-top: 0.5rem;
        }

        #blazor-error-ui {
            min-width: 80vw;
        }

        .error-modal-header {
            font-size: 1.5rem;
        }
    }

    .privevio-copyright {
        font-size: 100%;
    }

    @media(min-height: 659px) {
        #footer {
            display: flex;
            align-self: start;
            position: absolute;
            bottom: 0.5rem;
        }
    }

    @media(max-height: 658px) {
        #footer {
            margin-top: 1rem
        }

        #hubspot-conversations-iframe {
            margin-bottom: 0rem;
        }
    }

    #footer {
        display: flex;
        width: 100%;
        flex-direction: row;
        align-items: center;
        justify-content: space-between;
        padding-left: 1rem;
        padding-right: 1rem;
    }

    .footer-image {
        max-width: 17rem;
    }

    .generic-footer-image {
        max-width: 12rem;
    }

</style>


""";
    #endregion
    #region Render
    /// <summary>
    /// Emits five nested wrappers (splashContainer, loginwrapper, logincontent-wrapper,
    /// logincontent, container-fluid), then the footer as a sibling after them. Sequence numbers
    /// are fixed literals so the diff can match elements across renders. The conditional logo keeps
    /// its own numbers 12 to 14, which are simply absent when no logo is configured.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Later media rules win over earlier ones of equal specificity. At a 390px-wide viewport
        // the 500px and 400px queries both match, so .ableLogin ends at 18rem, not 20rem. At
        // 1280px only the 2560px query matches among the error-modal rules, giving a 3.5rem
        // header.
        builder.AddMarkupContent(0, Styles);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "splashContainer");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", "loginwrapper");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", "logincontent-wrapper");
        builder.AddAttribute(7, "class", "d-flex flex-column");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", "logincontent");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "container-fluid");
        // The logo is added only for a non-blank URL; a null settings object counts as blank
        // through the ?. operator.
        if (!string.IsNullOrWhiteSpace(Configuration?.LogoUrl))
        {
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "id", "splash-logo");
            builder.AddAttribute(14, "src", Configuration.LogoUrl);
            builder.CloseElement();
        }
        // The routed page content goes inside the innermost container, below the logo.
        builder.AddContent(15, Body);
        // These five closes end the five divs opened above, in reverse order, so the footer that
        // follows sits outside the splash container.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");
        // The styles place the footer by viewport height. At 659px or taller it is absolutely
        // positioned 0.5rem from the bottom; at 658px or shorter it flows after the card with a
        // 1rem top margin.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "id", "footer");
        builder.OpenComponent<Copyright>(19);
        builder.CloseComponent();
        // Without a configured footer image, the source and the class fall back together. The
        // bundled default image gets generic-footer-image (12rem max), while a configured image
        // gets footer-image (17rem max).
        string footerImageUrl = string.IsNullOrWhiteSpace(Configuration?.FooterImageUrl) ? "/images/logos/privevio_login_logo.png" : Configuration.FooterImageUrl;
        string footerImageClass = string.IsNullOrWhiteSpace(Configuration?.FooterImageUrl) ? "generic-footer-image" : "footer-image";
        builder.OpenElement(20, "img");
        builder.AddAttribute(21, "id", "footer-image");
        builder.AddAttribute(22, "class", footerImageClass);
        builder.AddAttribute(23, "src", footerImageUrl);
        // The alt text stays the same whether the default or a configured image is shown.
        builder.AddAttribute(24, "alt", "Privevio safeguarding logo");
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion
    #region Initialization
    /// <summary>
    /// The component renders again after this completes, and that render is when the logo and a
    /// custom footer image appear.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var configuration = await AzureFunctionsService.GetDomainConfigurationAsync();
        Configuration = configuration.SplashScreens;
    }
    #endregion
}
