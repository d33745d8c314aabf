using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Attributes
{
    /// <summary>
    /// Validation attribute whose outcome depends on another property of the same object, read
    /// through the base class.
    /// </summary>
    public class RequiredIfProvidedAttribute : LinkedPropertyAttribute
    {
        public RequiredIfProvidedAttribute(string otherPropertyName) : base(otherPropertyName)
        {
        }

        protected override ValidationResult IsValid(
            object value, ValidationContext validationContext)
        {
            // Non-empty values always pass; null, empty or whitespace-only strings count as
            // missing.
            if (value == null || (value is string && string.IsNullOrWhiteSpace(value as string)))
            {
                var other = GetOtherPropertyValue(validationContext);
                // A missing value fails unless it equals the other property's value, so two nulls
                // pass but an empty string against null fails.
                if (!Equals(value, other))
                {
                    return new ValidationResult(ErrorMessage ?? $"The field {validationContext.DisplayName} is required.");
                }
                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }
    }
}
