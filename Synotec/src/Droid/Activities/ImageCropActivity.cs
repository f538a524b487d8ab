/*
 * Hosts the image-crop presenter in the shared activity shell. It stops the visible-screen-size
 * check from running on this page.
 */
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Presenters;
using Synotec.Droid.Utils;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Point = Android.Graphics.Point;

namespace Synotec.Droid.Activities
{
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class ImageCropActivity : ShelledActivityBase<ImageCropPR>
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Once base setup is done, CheckIfVisibleScreenSizeChanged is detached from the root's
			// global-layout event, so layout passes here no longer trigger it.
			WindowRoot.ViewTreeObserver.GlobalLayout -= CheckIfVisibleScreenSizeChanged;
		}
	}
}
