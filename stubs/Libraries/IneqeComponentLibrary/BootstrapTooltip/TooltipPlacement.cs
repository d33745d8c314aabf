// Stand-in for IneqeComponentLibrary's TooltipPlacement: where IneqeBootstrapTooltip puts its text.
namespace IneqeComponentLibrary.BootstrapTooltip;

/// <summary>
/// Side of the wrapped content on which the tooltip shows.
/// </summary>
public enum TooltipPlacement
{
    Top
}
