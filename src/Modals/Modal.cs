using Blazored.Modal;
using Microsoft.AspNetCore.Components;

namespace ABLEWeb.Modals;

/// <summary>
/// Base of every modal body: receives the instance that hosts it, through which the body closes
/// with a result or cancels.
/// </summary>
public abstract class Modal : ComponentBase
{
    [CascadingParameter]
    protected BlazoredModalInstance ModalInstance { get; set; }
}
