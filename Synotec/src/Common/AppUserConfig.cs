/*
 * Holds a user's type, which stays null until one is set.
 */
namespace Synotec.Common
{
    public class AppUserConfig
    {
        public UserType? UserType { get; set; }
    }
}
