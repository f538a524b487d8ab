/*
 * Hosts the image-capture presenter in the shared activity shell.
 */
using System;
using System.IO;
using Synotec.Common;
using Synotec.Common.Data;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.Widgets;
using Synotec.Droid.Views;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Java.Lang;
using File = Java.IO.File;
using Math = System.Math;
using Uri = Android.Net.Uri;

namespace Synotec.Droid.Activities
{
	/// <summary>
	/// Screen-size and orientation changes are handled in place, so rotating does not recreate the
	/// activity.
	/// </summary>
	[Activity(Theme = "@style/Theme.Synotec", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class ImageCaptureActivity : ShelledActivityBase<ImageCapturePR>
	{
	}
}
