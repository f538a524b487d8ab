/*
 * Drives the app end to end through AppRun, whose Run takes text commands such as tap, type, pick,
 * zoom, gps, hold and back and returns the resulting screen as text. Each test signs in, opens a
 * screen from the icon board, and checks that text together with the files the app wrote and the
 * fake server's state. Markers pulls the map marker labels out of the text. Tests sum them to
 * count pins, reading a cluster as its number and an empty label as one pin.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>The icon board, designed interactions, documents, listing, filter, detail, maps and web page.</summary>
	public class ScreensTests
	{
		/// <summary>
		/// Key of the signed-in user's entry in the fake server's user table; its device list shows
		/// whether a sync arrived.
		/// </summary>
		const string AliceDevices = "1001:1";
		/// <summary>
		/// Sign-in is two steps: the identity, then the password on the next page.
		/// </summary>
		static readonly string[] SignIn = { "type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in" };

		/// <summary>The labels of the map markers on the screen: a cluster's count, an empty text for a single pin.</summary>
		static string[] Markers(string screen) => Regex.Matches(screen, "marker \\d+ \"([^\"]*)\" at").Select(m => m.Groups[1].Value).ToArray();

		[Fact]
		public void IconBoard_ShowsDesignedIconsThenAutomaticOnes_TheTrayAndTheTaskSummary()
		{
			using var run = new AppRun();
			var screen = run.Run(SignIn);
			// Button labels are read in screen order from lines indented two spaces.
			var buttons = Regex.Matches(screen, "^  button \"(.*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
			// The designed icons come first in a fixed order. Automatic ones follow in an order
			// the test doesn't pin, with no Home button and Sync as the last one.
			Assert.Equal(new[] { "Site inspection", "Sites", "Site map", "Assets", "Safety handbook" }, buttons.Take(5));
			Assert.Contains("Asset register", buttons.Skip(5));
			Assert.Contains("Site plan", buttons.Skip(5));
			Assert.DoesNotContain("Home", buttons);
			Assert.Equal("Sync", buttons.Last());
			Assert.Contains("[TasksLayout_Title] label \"3 tasks outstanding\"", screen);

			// The task summary label can be tapped and opens the task list, which has 3 rows.
			screen = run.Run("tap 3 tasks outstanding");
			Assert.Contains("activity TasksActivity", screen);
			Assert.Contains("[TaskList] list, 3 rows", screen);
		}

		[Fact]
		public void DesignedInteractions_OpenScreens_AskAboutDrafts_Sync_AndHandOffToTheDialler()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			Assert.Contains("activity ListingActivity", run.Run("tap Sites"));

			// Edits a field and chooses Save and exit, leaving a draft. Reopening the form then
			// finds that draft and asks whether to view it or start a new copy.
			run.Run("back", "tap Site inspection", "tap Inspection", "type Name Ann", "back", "tap Save and exit");
			var screen = run.Run("tap Site inspection");
			Assert.Contains("dialog \"Saved copies available\"", screen);
			Assert.Contains("button \"View saved\"", screen);
			Assert.Contains("button \"Create new\"", screen);
			Assert.Contains("activity FormActivity", run.Run("tap Create new"));

			// Backing out of the new copy and confirming the exit returns to the board before the
			// sync check.
			run.Run("back", "tap Exit without saving", "tap Yes, exit");
			// LastSeen is taken before the sync; a later value afterwards shows the Sync button
			// reached the server.
			var seen = run.ServerState.Users[AliceDevices].Devices.Single().LastSeen;
			screen = run.Run("tap Sync");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.True(run.ServerState.Users[AliceDevices].Devices.Single().LastSeen > seen, "the sync reached the server");

			// A detail-screen button hands a dial intent with the office number to the phone. Back
			// then returns to the detail screen, not the board.
			screen = run.Run("tap Sites", "tap York pump station 1", "tap Call the office");
			Assert.Contains("opened Intent { act=android.intent.action.DIAL dat=tel:01134960000 }", screen);
			Assert.Contains("activity DetailActivity", run.Run("back"));
		}

		[Fact]
		public void OpenDocument_DownloadsItFirst_ThenOpensTheViewer_AndBackReturnsToTheApp()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// The first tap only starts the download and reports that the file isn't there yet.
			// Afterwards, a file with the handbook's text exists under the app's files folder.
			var screen = run.Run("tap Safety handbook");
			Assert.Contains("toast \"The file has not been downloaded yet.\"", screen);
			Assert.Contains(Directory.GetFiles(run.Files, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).StartsWith("Acme Field Services - Safety handbook"));

			// The second tap opens the downloaded file as plain text through a content URI.
			screen = run.Run("tap Safety handbook");
			Assert.Matches("opened Intent \\{ act=android.intent.action.VIEW dat=content://\\S+ typ=text/plain \\}", screen);

			// Back from the viewer lands on the board, with the task summary still shown.
			screen = run.Run("back");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("[TasksLayout_Title] label \"3 tasks outstanding\"", screen);
		}

		[Fact]
		public void OpenDocument_TellsAStandardUserToUpgrade()
		{
			// A standard account gets an upgrade message instead of the viewer and stays on the
			// board.
			using var run = new AppRun();
			var screen = run.Run("type LoginIdBox standard@example.com", "tap Next", "type PasswordBox password1", "tap Sign in", "tap Safety handbook");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.DoesNotContain("opened Intent", screen);
			Assert.Contains("Please ask for an upgrade.", screen);
		}

		[Fact]
		public void Listing_GroupsAndSortsRows_SearchesAsYouType_AndOpensARow()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// The 23 rows are three town headers plus 20 sites. Harrogate's header is row 0 with 6
			// sites, Leeds's first site is row 8 of its 7, and York's header is row 15 with 7
			// sites below it.
			var screen = run.Run("tap Sites");
			Assert.Contains("[ItemsList] list, 23 rows", screen);
			Assert.Contains("row 0: [TitleLeft] label \"Harrogate\"", screen);
			Assert.Contains("row 8: [Thumb] image | [TitleLeft] label \"Leeds pump station 1\" | [TitleRight] label \"Open\" | [SubLeft] label \"Leeds\"", screen);
			Assert.Contains("row 15: [TitleLeft] label \"York\"", screen);

			// Searching a town keeps its header and its 6 sites, which makes 7 rows.
			screen = run.Run("type SearchBox Harrogate");
			Assert.Contains("[ItemsList] list, 7 rows", screen);
			Assert.DoesNotContain("York", screen);
			// words are split on any run of spaces
			Assert.Contains("[ItemsList] list, 12 rows", run.Run("type SearchBox york  1"));
			// Row 1, the first row under a town header, is a station-3 site.
			screen = run.Run("type SearchBox station 3");
			Assert.Matches("row 1: \\[Thumb\\] image \\| \\[TitleLeft\\] label \"\\w+ pump station 3\"", screen);

			screen = run.Run("tap York pump station 3");
			Assert.Contains("activity DetailActivity", screen);
			Assert.Contains("[TitleRight] label \"York pump station 3\"", screen);
		}

		[Fact]
		public void Filter_KeepsMatchingRows_IsRememberedForTheList_AndClears()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// The filter editor starts with a line on Id. Picking Town and typing a value builds
			// the single condition Town equals York.
			run.Run("tap Sites", "tap FilterBtn", "tap Id", "pick Town", "type ValueBox York");
			var screen = run.Run("tap Apply");
			Assert.Contains("activity ListingActivity", screen);
			// The search box shows the filtered columns as its hint. York's header plus its 7
			// sites make 8 rows.
			Assert.Contains("[SearchBox] field \"\" hint \"Filter: Town\"", screen);
			Assert.Contains("[ItemsList] list, 8 rows", screen);
			Assert.DoesNotContain("Leeds", screen);
			// Exactly one filters file is written, so the filter is kept for this list beyond the
			// listing screen.
			Assert.Single(Directory.GetFiles(run.Files, "filters-*.jsv", SearchOption.AllDirectories));

			// The map over the same list applies the stored filter: 7 pins in all.
			screen = run.Run("back", "tap Site map");
			Assert.Equal(7, Markers(screen).Sum(m => m == "" ? 1 : int.Parse(m)));

			// Clearing the filter restores all 20 pins.
			screen = run.Run("tap FilterBtn", "tap Clear", "tap Apply", "zoom 5");
			Assert.Equal(20, Markers(screen).Sum(m => m == "" ? 1 : int.Parse(m)));
		}

		[Fact]
		public void Filter_EveryLineMustHold_WithItsOwnOperator()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// The first line is Town does not equal York. Add filter then opens a second line,
			// whose value box is addressed as ValueBox#2.
			run.Run("tap Sites", "tap FilterBtn", "tap Id", "pick Town", "tap equals", "pick does not equal", "type ValueBox York", "tap Add filter");
			var screen = run.Run("tap Id", "pick Status", "tap equals", "pick contains", "type ValueBox#2 repair", "tap Apply");
			Assert.Contains("[SearchBox] field \"\" hint \"Filter: Town, Status\"", screen);
			// Both lines must hold. Only sites outside York whose status contains "repair" remain,
			// and the 6 Harrogate sites plus their header make 7 rows.
			Assert.Contains("[ItemsList] list, 7 rows", screen);
			Assert.Equal(6, Regex.Matches(screen, "label \"Harrogate pump station \\d\" \\| \\[TitleRight\\] label \"Under repair\"").Count);
		}

		[Fact]
		public void Detail_ShowsTheRowsLines_AndItsButtonRunsTheInteraction()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var screen = run.Run("tap Sites", "tap York pump station 2");
			Assert.Contains("activity DetailActivity", screen);
			// Each line pairs a header label on the left with the row's value on the right.
			Assert.Contains("[TitleLeft] label \"Site\"\n  [TitleLeft] label \"Site\"\n  [TitleRight] label \"York pump station 2\"", screen);
			Assert.Contains("[TitleLeft] label \"Status\"\n  [TitleRight] label \"Closed\"", screen);
			// The location line shows the row's latitude and longitude text unchanged.
			Assert.Contains("[TitleRight] label \"53.94456 -1.10275\"", screen);

			// The detail screen's button runs its designed interaction, which opens the inspection
			// form.
			screen = run.Run("tap Start inspection");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[Title] label \"Site inspection\"", screen);
		}

		[Fact]
		public void MappingScreen_ClustersPinsWhenZoomedOut_SeparatesThemZoomedIn_AndAPinOpensItsRow()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Zoomed out, every marker is a cluster of two or more, there are 2 to 10 of them, and
			// their counts add up to all 20 sites.
			var screen = run.Run("tap Site map");
			Assert.Contains("activity MappingActivity", screen);
			var markers = Markers(screen);
			Assert.InRange(markers.Length, 2, 10);
			Assert.All(markers, m => Assert.True(int.Parse(m) > 1));
			Assert.Equal(20, markers.Sum(int.Parse));

			// Zooming to level 14 around one York site leaves two single pins with empty labels.
			// The regex takes the marker number of the pin at that site's point.
			screen = run.Run("zoom 14 53.95120 -1.07319");
			Assert.Contains("map, zoom 14, 2 markers", screen);
			Assert.All(Markers(screen), m => Assert.Equal("", m));
			var york1 = Regex.Match(screen, "marker (\\d+) \"\" at 53.9512 -1.07319").Groups[1].Value;

			// Tapping the pin gives it the site's title and opens a popup with the title and the
			// town.
			screen = run.Run("tap marker " + york1);
			Assert.Contains($"marker {york1} \"York pump station 1\" at 53.9512 -1.07319\n        popup\n          label \"York pump station 1\"\n          label \"York\"", screen);

			// Tapping the popup opens that row's detail screen.
			screen = run.Run("tap popup");
			Assert.Contains("activity DetailActivity", screen);
			Assert.Contains("[TitleRight] label \"York pump station 1\"", screen);
		}

		[Fact]
		public void MappingScreen_SearchKeepsOnlyTheMatchingPins()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Searching Leeds keeps its 7 sites, which gather into a single cluster of 7 at zoom
			// 5.
			var screen = run.Run("tap Site map", "type SearchBox Leeds", "zoom 5");
			Assert.Equal(new[] { "7" }, Markers(screen));
			Assert.Contains("at 53.78398 -1.54566", screen);
		}

		[Fact]
		public void MapDisplay_ShowsThePoint_RoutesFromTheUser_AndHandsOffToNavigation()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Fakes the user's GPS fix, which the route below uses as its start point.
			run.Run("gps 53.80 -1.55");
			// Tapping the coordinate line on the detail screen opens the map display with one
			// unlabelled pin at the site.
			var screen = run.Run("tap Sites", "tap York pump station 1", "tap 53.95120 -1.07319");
			Assert.Contains("activity MapDisplayActivity", screen);
			Assert.Contains("[RightBtn0] button \"Route\"", screen);
			Assert.Equal(new[] { "" }, Markers(screen));
			Assert.Contains("at 53.9512 -1.07319", screen);

			// Route measures from the faked fix to the site and shows 35.49 km.
			screen = run.Run("tap Route");
			Assert.Contains("[routeDistance] label \"35.49 km\"", screen);
			Assert.Contains("[navButton] button \"Navigate\"", screen);

			// Navigate hands the destination's latitude and longitude to the maps app by intent.
			// Back returns to the map display.
			screen = run.Run("tap Navigate");
			Assert.Contains("opened Intent { act=android.intent.action.VIEW dat=http://maps.google.com/maps?daddr=53.9512,-1.07319 cmp=com.google.android.apps.maps/com.google.android.maps.MapsActivity }", screen);
			Assert.Contains("activity MapDisplayActivity", run.Run("back"));
		}

		[Fact]
		public void MapCapture_ALongPressSetsTheLocationQuestion()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Opens map capture from the form's location question; no marker is shown until a
			// point is chosen.
			var screen = run.Run("tap Site inspection", "tap Inspection", "tap Pick on map");
			Assert.Contains("activity MapCaptureActivity", screen);
			Assert.Contains("[Title] label \"Location\"", screen);
			Assert.Empty(Markers(screen));

			// A long press drops one pin at the pressed point.
			screen = run.Run("hold map 53.9 -1.2");
			Assert.Contains("marker 1 \"\" at 53.9 -1.2", screen);

			// Back writes the pressed point into the location question with six decimals and an
			// accuracy of 5 m.
			screen = run.Run("back");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[LocationDisplay] label \"Latitude: 53.900000\\nLongitude: -1.200000\\nAccuracy: 5m\"", screen);
		}

		[Fact]
		public void WebDisplay_ShowsTheRowsPageInTheApp_WithItsTitle()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// The page address is built from the row's Id cell. It is shown in an in-app web view
			// and used as the title, with no dialog or external intent.
			var screen = run.Run("tap Sites", "tap York pump station 1", "tap Open site page");
			Assert.Contains("activity WebDisplayActivity", screen);
			Assert.Contains("[WebView] web page \"https://sites.example.com/S02\"", screen);
			Assert.Contains("[Title] label \"https://sites.example.com/S02\"", screen);
			Assert.DoesNotContain("dialog", screen);
			Assert.DoesNotContain("opened", screen);

			Assert.Contains("activity DetailActivity", run.Run("back"));
		}
	}
}
