/*
 * Outcome of a security check; Authenticated is true only when Status is Success, which is also
 * named Authenticated.
 */
namespace Access.Mobile.Platform.Abstractions.Models
{
    public class SecurityAuthenticationResult
    {
        public SecurityAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public bool Authenticated => Status == SecurityAuthenticationResultStatus.Success;
    }
}
