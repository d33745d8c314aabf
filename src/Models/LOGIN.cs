using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace ABLEWeb.Models
{
    /// <summary>  
    /// Data Transfer Object (DTO) - Login Attempt (to ABLE (v3/v4) Services).
    /// </summary>
    public class LoginAttemptDto : IDomainDependant
    {
        /// <summary>  
        /// Email.  
        /// </summary>  
        /// <value>The email.</value>  
        [Required]
        [MaxLength(50, ErrorMessage = "The Email field cannot be longer than 50 characters.")]
        [JsonPropertyName("email")]
        public string Email { get; set; }

        /// <summary>  
        /// Password.  
        /// </summary>  
        /// <value>The password.</value>  
        [Required]
        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>  
        /// Parent organisation code.  
        /// </summary>  
        /// <value>The parent organisation code.</value>  
        [Required]
        [Display(Name = "Organisation")]
        [JsonPropertyName("parentOrganisationCode")]
        public string ParentOrganisationCode { get; set; }
    }

    /// <summary>  
    /// Data Transfer Object (DTO) - Login Success (Reply from ABLE (v3/v4) Services).
    /// </summary>
    public class LoginSuccessDto
    {
        /// <summary>  
        /// App user.  
        /// </summary>  
        /// <value>The user.</value>  
        [JsonPropertyName("appUser")]
        public User User { get; set; }

        /// <summary>  
        /// Access token.  
        /// </summary>  
        /// <value>The access token.</value>  
        [JsonPropertyName("accessToken")]
        public string AccessToken { get; set; }

        /// <summary>  
        /// Refresh token.  
        /// </summary>  
        /// <value>The refresh token.</value>  
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
