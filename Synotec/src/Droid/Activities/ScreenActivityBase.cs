/*
 * Adds a title-bar logo to screens whose view model implements IScreenViewModel, refreshed on
 * every resume after the base activity's own resume work. With no provider configured, the
 * built-in icon is shown and the text is cleared. With a provider, its logo file is shown if the
 * file exists and decodes; otherwise the provider name is shown as text.
 */
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.ViewModels;
using Android.Widget;
using Synotec.Droid.Utils;
using Android.Graphics;
using Synotec.Common.Models;
using Android.Views;

namespace Synotec.Droid.Activities
{
    public class ScreenActivityBase<T> : ShelledActivityBase<T> where T : class, IViewModel, new()
    {
        /// <summary>
        /// This uses an as-cast, so a view model that is not an IScreenViewModel gives null, and
        /// OnResume then throws.
        /// </summary>
        protected IScreenViewModel ScreenViewModel { get { return this.IViewModel as IScreenViewModel; } }

        protected override void OnResume()
        {
            base.OnResume();
            ////App logo
            if (!ScreenViewModel.TitleLogoEnabled)
                return;

            using (var imgView = FindViewById<ImageView>(Resource.Id.itsImgLogo))
            using (var txtView = FindViewById<TextView>(Resource.Id.itsTxtLogo))
            {
                if (AppConfig.Provider != null)
                {
                    if (AppConfig.Provider.HasLogo && AppConfig.FileSystem.FileExists(AppConfig.Provider.LogoPath))
                    {
                        // The name is set first, so it stays as fallback text when the file
                        // decodes to nothing.
                        txtView.Text = AppConfig.Provider.Name;
                        using (var bmp = BitmapFactory.DecodeFile(AppConfig.Provider.LogoPath))
                        {
                            if (bmp != null && bmp.Height > 0 && bmp.Height > 0) //it will already be resized to fit the allotted space
                            {
                                imgView.SetImageBitmap(bmp);
                                imgView.Visibility = ViewStates.Visible;
                                txtView.Text = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        txtView.Text = AppConfig.Provider.Name;
                    }
                }
                else
                {
                    imgView.SetImageResource(Resource.Drawable.synotecicon43);
                    imgView.Visibility = ViewStates.Visible;
                    txtView.Text = string.Empty;
                }
            }
        }
    }
}
