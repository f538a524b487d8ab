/*
 * Binds the shell activity base to the mapping presenter.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Synotec.Mobile.Presenters;

using Synotec.Droid.UI;
using Synotec.Common.Utils;
using Synotec.Droid.Abstraction;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// Orientation and screen size changes are handled in place, so the activity survives rotation.
	/// </summary>
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MappingActivity : ShelledActivityBase<MappingPR>
	{

	}
}
