using Android.App;
using Android.Content.PM;

using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;

namespace Synotec.Droid.Activities
{
	//Used for Nfid and Barcode captures
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class BarcodeCaptureActivity : ShelledActivityBase<BarcodeCapturePR>
	{

	}
}
