/*
 * Plain data holder for an email, a password and its confirmation.
 */
namespace CalroMex.Models
{
    public class RegisterBindingModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }
    }
}
