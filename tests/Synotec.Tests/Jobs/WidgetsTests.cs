/*
 * Drives form widgets through AppRun and checks both the screen text and each entry's saved
 * instance XML. Where a test needs what the phone provides, it sets the headless Android layer
 * directly: a place for the geocoder, the GPS switch, or a fixed clock through CoreTime's
 * resolver. The clock and the GPS switch are put back in finally blocks, so later commands and
 * tests see the defaults. Instance reads an entry's saved XML so answers can be checked as stored.
 */
using System;
using System.IO;
using System.Linq;
using Android.Headless;
using Synotec.Common;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>Date and time pickers, action and step buttons, the hidden REST call, the section image and the location field.</summary>
	public class WidgetsTests
	{
		/// <summary>
		/// Login steps for either seeded user; the password is the same for both.
		/// </summary>
		static string[] SignIn(string user = "alice@example.com") => new[] { "type LoginIdBox " + user, "tap Next", "type PasswordBox password1", "tap Sign in" };

		static string Instance(FormEntry entry) => File.ReadAllText(entry.InstanceXmlPath);

		/// <summary>The place the phone's geocoder knows.</summary>
		static void KnowCanalRoad()
		{
			// Places is shared, so the list is locked while the address is added.
			lock (HeadlessAndroid.Places)
				HeadlessAndroid.Places.Add(new Android.Locations.Address { FeatureName = "Leeds pump station 1", SubThoroughfare = "12", Thoroughfare = "Canal Road", Locality = "Leeds", AdminArea = "England", PostalCode = "LS12 2PX", CountryCode = "GB", Latitude = 53.8001, Longitude = -1.5502 });
		}

		[Fact]
		public void DateAndTimePickers_RoundANewTimeUpToTheInterval_AndSaveWhatIsPicked()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			run.Run("tap Site inspection");
			string screen;
			// A clock fixed at 10:07 makes the new time widget round up to 10:15. The resolver is
			// cleared right after, so the rest of the run uses the real clock.
			CoreTime.LocalDateTimeResolver = () => new DateTime(2026, 12, 1, 10, 7, 0);
			try
			{
				screen = run.Run("tap Inspection");
			}
			finally
			{
				CoreTime.ClearResolvers();
			}
			Assert.Contains("[Date] date \"2026-12-01\"", screen);
			Assert.Contains("[Time] label \"10:15\"", screen);

			// Tapping the time label opens a picker dialog with no title.
			screen = run.Run("type Date 2026-03-05", "tap 10:15");
			Assert.Contains("dialog \"\"", screen);
			screen = run.Run("pick 09:30", "tap OK");
			Assert.Contains("[Time] label \"09:30\"", screen);
			// Date#2 addresses the second control named Date on the page.
			screen = run.Run("type Date#2 2026-04-01", "type Time 08:15");
			Assert.Contains("[Date] date \"2026-04-01\"", screen);
			Assert.Contains("[Time] time \"08:15\"", screen);

			// The saved XML is checked for the first date and the time picked in the dialog.
			run.Run("back", "tap Save and exit");
			var xml = Instance(Assert.Single(FormEntry.GetEntries(false)));
			Assert.Contains("<visitdate>2026-03-05</visitdate>", xml);
			Assert.Contains("<visittime>09:30:00", xml);
		}

		[Fact]
		public void ActionButtons_GeocodeTheAddress_SaveInPlace_AndSaveAndClose()
		{
			using var run = new AppRun();
			KnowCanalRoad();
			run.Run(SignIn());
			// The control name has a space, so it is quoted.
			run.Run("tap Site actions", "type \"Enter text\" 12 Canal Road Leeds");
			// Find coordinates geocodes the typed address against the faked place and writes its
			// latitude and longitude into the result.
			var screen = run.Run("tap Find coordinates");
			Assert.Contains("[Result] label \"53.8001 -1.5502\"", screen);

			// Save draft stores the entry but stays on the form. The actions answer records which
			// button was used.
			screen = run.Run("tap Save draft");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("toast \"Saved\"", screen);
			var entry = Assert.Single(FormEntry.GetEntries(false));
			Assert.Contains("<coords>53.8001 -1.5502</coords><actions>Save draft</actions>", Instance(entry));

			// Save and close updates the same single entry and returns to the board.
			screen = run.Run("tap Save and close");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("<actions>Save and close</actions>", Instance(Assert.Single(FormEntry.GetEntries(false))));
		}

		[Fact]
		public void StepButtons_OnTheCurrentStep_EndTheFormWithThePickedOutcome()
		{
			using var run = new AppRun();
			// Signs in as the second user, who has two tasks, then opens the review task.
			run.Run(SignIn("bob@example.com"));
			run.Run("tap 2 tasks outstanding", "tap Review Leeds site actions");
			var screen = run.Run("tap Review the actions *");
			Assert.Contains("[Answer] field \"12 Canal Road Leeds\"", screen);
			Assert.Contains("button \"Approve\"", screen);
			Assert.Contains("button \"Refer\"", screen);

			// Picking Approve sets the step's outcome, and swiping to the last page shows Upload.
			screen = run.Run("tap Approve", "swipe left");
			Assert.Contains("[UploadBtn] button \"Upload\"", screen);
			screen = run.Run("tap Upload");
			Assert.Contains("activity TaskDetailsActivity", screen);

			// The server has one entry. Its stored JSON holds the answer in the XML and a
			// StepResult naming the review step and the picked outcome, and the entry is
			// attributed to user 2.
			var received = Assert.Single(run.ServerState.Entries.Values);
			var sent = File.ReadAllText(Path.Combine(run.ServerState.EntryDir(1001, received.Id), "entry.json"));
			Assert.Contains("<review>Approve</review>", sent);
			Assert.Contains("\"StepResult\":{\"StepName\":\"review\",\"Result\":\"Approve\"", sent);
			Assert.Equal(2, received.UserId);
		}

		[Fact]
		public void RestCall_OnLoad_StoresStatusAndBody_AndIsNotRepeatedForTheSavedEntry()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			// Loading the form makes the REST call once, which raises the server counter to 1 and
			// fills the reference number. The field that keeps the raw response is not shown.
			var screen = run.Run("tap Site actions");
			Assert.Contains("[TitleText] label \"Reference number\"\n  [Answer] field \"1\"", screen);
			Assert.Equal(1, run.ServerState.Counters["1001:actions"]);
			Assert.DoesNotContain("label \"Reference\"", screen);

			run.Run("tap Save and close");
			// The hidden answer keeps status and body joined by a bar, 200|1, and refno holds the
			// body.
			Assert.Contains("<ref>200|1</ref><refno>1</refno>", Instance(Assert.Single(FormEntry.GetEntries(false))));

			// Reopening the saved copy must not call again, so the counter stays at 1.
			screen = run.Run("tap Site actions", "tap View saved", "tap Site actions", "tap Open");
			Assert.Contains("[Answer] field \"1\"", screen);
			Assert.Equal(1, run.ServerState.Counters["1001:actions"]);
		}

		[Fact]
		public void SectionHeader_ShowsAnAnswersImage_OrTheFormsImage_AndEnlargesItOnATap()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			var screen = run.Run("tap Site actions");
			// The section header shows an image taken from an answer. The view check confirms a
			// drawable was set, not just an empty ImageView.
			Assert.Contains("[TitleText] label \"Pump\"\n  [Image] image", screen);
			var image = Synotec.Droid.Utils.DroidUtils.GetIdFromString("Image");
			Assert.True(HeadlessAndroid.Run(() => HeadlessAndroid.CurrentActivity.Window.DecorView.FindViewById(image) is Android.Widget.ImageView { Drawable: not null }), "the downloaded image is shown");
			run.Run("tap Save and close");
			// The answer stores the icon's URL path.
			Assert.Contains("/Content/Provider/1001/Icons/pump.png</banner>", Instance(Assert.Single(FormEntry.GetEntries(false))));

			// This form's section has no such answer and shows the form's own image instead.
			screen = run.Run("tap Site inspection", "tap Evidence");
			Assert.Contains("[TitleText] label \"Media\"\n  [Image] image", screen);

			screen = run.Run("tap Image");
			Assert.Contains("activity ImageDisplayActivity", screen);
			Assert.Contains("[Title] label \"Media\"", screen);
			// ShowsImage walks the whole view tree for any ImageView that has a drawable.
			static bool ShowsImage(Android.Views.View v) => v is Android.Widget.ImageView { Drawable: not null } || v is Android.Views.ViewGroup g && Enumerable.Range(0, g.ChildCount).Any(i => ShowsImage(g.GetChildAt(i)));
			Assert.True(HeadlessAndroid.Run(() => ShowsImage(HeadlessAndroid.CurrentActivity.Window.DecorView)), "the image is shown");
		}

		[Fact]
		public void Location_CapturesAGpsFix_AndLooksUpItsAddress()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			// place seeds the geocoder with an address at that point before the form opens.
			run.Run("place 53.8001 -1.5502 12 Canal Road, Leeds, England", "tap Site inspection", "tap Inspection");
			var screen = run.Run("tap Get GPS location");
			// Until a fix arrives, the widget shows a capturing message.
			Assert.Contains("\"Capturing GPS location...\"", screen);

			// A fix arrives with an accuracy of 5.
			screen = run.Run("gps 53.8 -1.55");
			Assert.Contains("[LocationDisplay] label \"Latitude: 53.800000\\nLongitude: -1.550000\\nAccuracy: 5m\"", screen);
			// Find address appends the looked-up address lines below the coordinates.
			screen = run.Run("tap Find address");
			Assert.Contains("Accuracy: 5m\\n\\n12 Canal Road\\nLeeds\\nEngland \\n\"", screen);

			run.Run("back", "tap Save and exit");
			// Saved as the GeoPoint text followed by bar-separated address parts, left blank where
			// the place has none.
			Assert.Contains("<location>53.8 -1.55 0 5 0|12|Canal Road|Leeds||England||</location>", Instance(Assert.Single(FormEntry.GetEntries(false))));
		}

		[Fact]
		public void Rules_RestOnCondition_CallsOnceTheConditionHolds_AndAFailureKeepsItsStatus()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			run.Run("tap Site actions");
			// "Unit" alone doesn't meet the rule's condition, so there is no call and no toast.
			var screen = run.Run("type \"Enter text\" Unit");
			Assert.DoesNotContain("toast", screen);
			// "Unit 9" meets the condition; the call fails with 404 and its message is shown as a
			// toast.
			screen = run.Run("type \"Enter text\" Unit 9");
			Assert.Contains("toast \"The remote server returned an error: (404) Not Found.\"", screen);

			run.Run("tap Save and close");
			Assert.Contains("<address>Unit 9</address>", Instance(Assert.Single(FormEntry.GetEntries(false))));
			// The lookup answer keeps the 404 status with an empty body.
			Assert.Contains("<lookup>404|</lookup>", Instance(Assert.Single(FormEntry.GetEntries(false))));
		}

		[Fact]
		public void Rules_AnUnknownAddressKeepsTheButtonText_AndLocationOffAsksToTurnItOn()
		{
			using var run = new AppRun();
			run.Run(SignIn());
			run.Run("tap Site actions", "type \"Enter text\" 1 Nowhere Lane");
			// For an address the geocoder doesn't know, a toast appears and the result label keeps
			// the button's text.
			var screen = run.Run("tap Find coordinates");
			Assert.Contains("toast \"The location of the address could not be found.\"", screen);
			Assert.Contains("[Result] label \"Find coordinates\"", screen);

			run.Run("tap Save and close", "tap Site inspection", "tap Inspection");
			// With location off, the widget asks for it to be turned on and never starts
			// capturing.
			HeadlessAndroid.GpsEnabled = false;
			try
			{
				screen = run.Run("tap Get GPS location");
			}
			finally
			{
				HeadlessAndroid.GpsEnabled = true;
			}
			Assert.Contains("\"Please turn on location services.\"", screen);
			Assert.DoesNotContain("Capturing GPS location", screen);
		}
	}
}
