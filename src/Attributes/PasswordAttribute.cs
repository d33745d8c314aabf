/*
 * Accepts a password of eight or more characters with a lowercase letter, an uppercase letter and
 * a digit; null or whitespace-only values pass unchecked.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ABLEWeb.Attributes
{
    public class PasswordAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var password = value?.ToString();

            if (string.IsNullOrWhiteSpace(password))
            {
                return ValidationResult.Success;
            }

            // Secret12 matches; secret12 fails, because no lookahead finds an uppercase letter.
            var rgx = new Regex("^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d).{8,}$");

            if (!rgx.IsMatch(password))
            {
                // Naming the member ties the error to that field.
                return new ValidationResult("Passwords must be at least 8 characters long, contain one uppercase letter and one number.", new[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
