using ABLEWeb.Attributes;
using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Models
{
    /// <summary>  
    /// Data Transfer Object (DTO) - Begin Reset Password (to ABLE (v3/v4) Services).
    /// </summary>
    public class BeginResetPasswordDto : IDomainDependant
    {
        /// <summary>  
        /// Email.  
        /// </summary>  
        /// <value>The email.</value>  
        [Required]
        [EmailAddress]
        [MaxLength(50, ErrorMessage = "The Email field cannot be longer than 50 characters.")]
        public string Email { get; set; }

        /// <summary>  
        /// Parent organisation code.  
        /// </summary>  
        /// <value>The parent organisation code.</value>  
        [Required]
        [Display(Name = "Organisation")]
        public string ParentOrganisationCode { get; set; }
    }

    /// <summary>
    /// Data Transfer Object (DTO) - Execute Reset Password. Unlike BeginResetPasswordDto, it
    /// carries no parent organisation code and is not IDomainDependant. ConfirmPassword must equal
    /// NewPassword exactly, or validation fails with "Passwords do not match."
    /// </summary>
    public class ExecuteResetPasswordDto
    {
        /// <summary>  
        /// Reset password token. JWT code.  
        /// </summary>  
        /// <value>The reset password token code.</value>  
        [Required]
        public string Code { get; set; }

        /// <summary>  
        /// New password.  
        /// </summary>  
        /// <value>The new password.</value>  
        [Required]
        [Password]
        public string NewPassword { get; set; }

        /// <summary>  
        /// Confirmation of new password.  
        /// </summary>  
        /// <value>The new password.</value>  
        [Required]
        [Compare(nameof(NewPassword), ErrorMessage = "Passwords do not match.")]
        public string ConfirmPassword { get; set; }
    }
}
