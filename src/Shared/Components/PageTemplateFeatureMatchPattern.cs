/*
 * Two match modes, All and Any; All is zero, so it is the default value.
 */
namespace ABLEWeb.Shared.Components;

public enum PageTemplateFeatureMatchPattern
{
    All,
    Any
}
