/*
 * Question kinds of a digital test, read and written as JSON through EnumJsonConverter, with
 * Display names that give readable labels.
 */
using ABLEWeb.JsonConverters;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    [JsonConverter(typeof(EnumJsonConverter))]
    public enum DigitalTestQuestionType
    {
        [Display(Name = "Multiple Choice")]
        MultiChoice,
        [Display(Name = "Single Choice")]
        SingleChoice
    }
}
