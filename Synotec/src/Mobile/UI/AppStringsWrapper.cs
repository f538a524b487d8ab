/*
 * Derives from the common AppStrings type and adds only a public parameterless constructor.
 */
namespace Synotec.Mobile.UI
{
    public class AppStringsWrapper : Synotec.Common.AppStrings
    {
        public AppStringsWrapper()
        {
        }
    }
}
