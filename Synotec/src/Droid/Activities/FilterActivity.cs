/*
 * Binds the shell activity base to the filter presenter.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;

using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;

using Java.Util;
using Synotec.Common.Utils;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// The activity handles orientation and screen size changes itself, so it is not recreated on
	/// rotation.
	/// </summary>
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class FilterActivity : ShelledActivityBase<FilterPR>
	{
	}

}
