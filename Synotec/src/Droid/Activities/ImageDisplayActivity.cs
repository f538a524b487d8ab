/*
 * Binds the shared shell activity base to the image display presenter and adds nothing of its own.
 */
using Android.App;
using Android.Content.PM;

using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class ImageDisplayActivity : ShelledActivityBase<ImageDisplayPR>
	{

	}
}
