/*
 * Lists date filter choices; All is member zero, so an unset DateFilterMode holds All.
 */
namespace ABLEWeb.Shared.Components;

public enum DateFilterMode
{
    All,
    ThisWeek,
    ThisMonth,
    ThisYear,
    Custom
}
