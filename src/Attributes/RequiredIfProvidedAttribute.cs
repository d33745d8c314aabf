/*
 * Makes a field required only while another property holds a value; that property is named in the
 * constructor and read through the base GetOtherPropertyValue. A field that has a value always
 * passes.
 */
using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Attributes
{
    public class RequiredIfProvidedAttribute : LinkedPropertyAttribute
    {
        public RequiredIfProvidedAttribute(string otherPropertyName) : base(otherPropertyName)
        {
        }

        protected override ValidationResult IsValid(
            object value, ValidationContext validationContext)
        {
            // A whitespace-only string counts as missing, the same as null.
            if (value == null || (value is string && string.IsNullOrWhiteSpace(value as string)))
            {
                var other = GetOtherPropertyValue(validationContext);
                // A missing value fails only when the other property is provided, that is neither
                // null nor a blank string.
                if (other != null && !(other is string && string.IsNullOrWhiteSpace(other as string)))
                {
                    // An ErrorMessage set on the attribute replaces the default message, which
                    // names the field by its display name.
                    return new ValidationResult(ErrorMessage ?? $"The field {validationContext.DisplayName} is required.");
                }
                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }
    }
}
