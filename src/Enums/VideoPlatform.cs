/*
 * Video hosting platforms; YouTube is zero and therefore the default value.
 */
namespace ABLEWeb.Enums;

public enum VideoPlatform
{
    YouTube,
    Vimeo,
    Dailymotion
}
