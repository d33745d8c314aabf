using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Attributes
{
    /// <summary>
    /// Base for validation attributes whose outcome depends on another property of the same
    /// object, named by the derived attribute.
    /// </summary>
    public abstract class LinkedPropertyAttribute : ValidationAttribute
    {
        private readonly string OtherPropertyName;

        protected LinkedPropertyAttribute(string otherPropertyName)
        {
            OtherPropertyName = otherPropertyName;
        }

        /// <summary>
        /// Reads the linked property from the object being validated.
        /// </summary>
        protected object? GetOtherPropertyValue(ValidationContext validationContext)
        {
            return validationContext.ObjectType.GetProperty(OtherPropertyName)?.GetValue(validationContext.ObjectInstance);
        }
    }
}
