/*
 * Code-behind that lets a parent pass a Styling string into the component.
 */
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Shared.Components;

public partial class Copyright
{
	[Parameter]
	public string Styling { get; set; }
}
