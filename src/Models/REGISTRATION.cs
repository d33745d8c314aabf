using ABLEWeb.Attributes;
using System.ComponentModel.DataAnnotations;

namespace ABLEWeb.Models
{
    /// <summary>
    /// Shared fields and validation for account registration. Members are virtual so a subclass can
    /// override one to change its attributes, as RegistrationViewModel does to label
    /// ParentOrganisationCode "Organisation". RegistrationDto adds nothing, so it validates exactly
    /// as this base does. Only the view model adds ConfirmPassword, which is therefore never part
    /// of the DTO.
    /// </summary>
    public abstract class RegistrationBase : IDomainDependant
    {
        /// <summary>  
        /// Name.  
        /// </summary>  
        /// <value>The name.</value>  
        [Required]
        [PersonName]
        [MaxLength(50, ErrorMessage = "The Name field cannot be longer than 50 characters.")]
        public virtual string Name { get; set; }

        /// <summary>  
        /// Email.  
        /// </summary>  
        /// <value>The email.</value>  
        [Required]
        [EmailAddress]
        [MaxLength(50, ErrorMessage = "The Email field cannot be longer than 50 characters.")]
        public virtual string Email { get; set; }

        /// <summary>  
        /// Password.  
        /// </summary>  
        /// <value>The password.</value>  
        [Required]
        [Password]
        [MaxLength(100, ErrorMessage = "The Password field cannot be longer than 100 characters.")]
        public virtual string Password { get; set; }

        /// <summary>  
        /// Parent organisation code.  
        /// </summary>  
        /// <value>The parent organisation code.</value>  
        [Required]
        public virtual string ParentOrganisationCode { get; set; }
    }

    /// <summary>  
    /// Data Transfer Object (DTO) - Account Registration (to ABLE (v3/v4) Services).  
    /// </summary>  
    public class RegistrationDto : RegistrationBase
    {
    }

    /// <summary>  
    /// View Model - Account Registration.  
    /// </summary>  
    public class RegistrationViewModel : RegistrationBase
    {
        /// <summary>  
        /// Parent organisation code.  
        /// </summary>  
        /// <value>The parent organisation code.</value>
        [Display(Name = "Organisation")]
        public override string ParentOrganisationCode { get; set; }

        /// <summary>  
        /// Confirmation of password.  
        /// </summary>  
        /// <value>The confirmed password.</value> 
        [Required]
        [Compare(nameof(Password), ErrorMessage = "Passwords do not match.")]
        [Display(Name = "Confirm Password")]
        public string ConfirmPassword { get; set; }
    }
}
