/*
 * Plain holder for an email and password pair.
 */
namespace Synotec.Mobile.ViewModels
{
    public class TwoFactorUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
