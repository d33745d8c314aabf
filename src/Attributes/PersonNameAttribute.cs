/*
 * Accepts a name of at least three characters taken only from ASCII letters, space, comma, period,
 * apostrophe and hyphen; null or whitespace-only values pass unchecked.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ABLEWeb.Attributes
{
    public class PersonNameAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var name = value?.ToString();

            if (string.IsNullOrWhiteSpace(name))
            {
                return ValidationResult.Success;
            }

            // abc matches; ab is too short, and any accented letter such as é fails the class.
            var rgx = new Regex("^[a-zA-Z ,.'-]{3,}$");

            if (!rgx.IsMatch(name))
            {
                return new ValidationResult("Names must be at least 3 characters long and can only contain letters, spaces and certain special characters.", new[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
