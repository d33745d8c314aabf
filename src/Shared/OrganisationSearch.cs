/*
 * Wraps a typeahead that lets the user pick an organisation by name while the bound value is its
 * code. Searching filters the Organisations parameter by a case-insensitive name substring, and a
 * chosen item is converted to its Code. The selected code is shown by looking its name back up in
 * the same list, and changes go to the parent through ValueChanged.
 */
using Blazored.Typeahead;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;

namespace ABLEWeb.Shared
{
    public class OrganisationSearch : ComponentBase
    {
        [Parameter]
        public string Placeholder { get; set; }
        [Parameter]
        public string Styling { get; set; }
        [Parameter]
        public IEnumerable<OrganisationSearchItem> Organisations { get; set; }

        [Parameter]
        public string Value { get; set; }
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }
        [Parameter]
        public Expression<Func<string>> ValueExpression { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BlazoredTypeahead<OrganisationSearchItem, string>>(0);
            builder.AddAttribute(1, "SearchMethod", new Func<string, Task<IEnumerable<OrganisationSearchItem>>>(SearchOrganisationsAsync));
            builder.AddAttribute(2, "ConvertMethod", new Func<OrganisationSearchItem, string>(org => org.Code));
            builder.AddAttribute(3, "EnableDropDown", true);
            builder.AddAttribute(4, "Value", Value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, NotifySelectedOrganisationCodeChangedAsync));
            builder.AddAttribute(6, "ValueExpression", ValueExpression);
            // Sets the suggestion limit to the list size, so every match is listed. Organisations
            // must be non-null at this point.
            builder.AddAttribute(7, "MaximumSuggestions", Organisations.Count());
            builder.AddAttribute(8, "placeholder", Placeholder ?? "Please select your organisation");
            builder.AddAttribute(9, "class", Styling);
            builder.AddAttribute(10, "ResultTemplate", (RenderFragment<OrganisationSearchItem>)(organisation => resultBuilder =>
            {
                resultBuilder.AddContent(11, organisation.Name);
            }));
            builder.AddAttribute(12, "SelectedTemplate", (RenderFragment<string>)(code => selectedBuilder =>
            {
                // A code that is not in the list renders as empty text.
                selectedBuilder.AddContent(13, Organisations.FirstOrDefault(x => x.Code == code)?.Name);
            }));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // Throws when the component is used without a bound expression, for example without
            // @bind-Value.
            if (ValueExpression == null)
            {
                throw new ArgumentNullException(nameof(ValueExpression), $"The {nameof(ValueExpression)} parameter is required for binding to a EditForm view model member.");
            }
        }

        /// <summary>
        /// A blank search returns the whole list. Otherwise "hill" matches "Hill School", and items
        /// with a null Name are skipped.
        /// </summary>
        private async Task<IEnumerable<OrganisationSearchItem>> SearchOrganisationsAsync(string searchText) =>
            await Task.FromResult(string.IsNullOrWhiteSpace(searchText) ? Organisations : Organisations?.Where(x => x.Name != null && x.Name.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)));

        private async Task NotifySelectedOrganisationCodeChangedAsync(string code)
        {
            // With no listener attached, the selection is not passed anywhere.
            if (ValueChanged.HasDelegate)
            {
                await ValueChanged.InvokeAsync(code);
            }
        }
    }
}
