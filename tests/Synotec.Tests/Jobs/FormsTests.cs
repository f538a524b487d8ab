/*
 * Fills in the seeded "Site inspection" form on the device app and checks pages, validation,
 * repeat groups, calculated fields and choice lists. It also covers the saved draft, upload,
 * printing and bound list rows, the global value and the server's copy. OpenForm signs in and
 * opens the first page, and ToTheEnd walks from there to the end page; it relies on the inspector
 * name being filled first. AddPart, the row that Parts used needs, is shared with the capture
 * tests. The last test calls the flex layout engine directly, with no app running.
 */
using System;
using System.IO;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>The "Site inspection" form of the seed, filled in on the device program.</summary>
	public class FormsTests
	{
		/// <summary>Signs alice in and opens a new entry of the form at its first page.</summary>
		static AppRun OpenForm()
		{
			var run = new AppRun();
			run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in", "tap Site inspection", "tap Inspection");
			// The asterisk on the title marks Inspector as a required answer, and seeing it
			// confirms the first page is open.
			Assert.Contains("[TitleText] label \"Inspector *\"", run.Screen);
			return run;
		}

		static string Instance(FormEntry entry) => File.ReadAllText(entry.InstanceXmlPath);

		/// <summary>On the evidence page: the one row that "Parts used" needs (repeatMin 1), back on the page.</summary>
		internal static readonly string[] AddPart = { "tap Add part", "type Enter text Bolt", "swipe right" };

		[Fact]
		public void StartANewEntry_ThenResumeTheSavedDraft()
		{
			using var run = new AppRun();
			var screen = run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in", "tap Site inspection");
			Assert.Contains("[FormName] label \"Site inspection\"", screen);
			// Opening the form shows its start page, with a button for each page, such as
			// Evidence.
			Assert.Contains("button \"Evidence\"", screen);

			screen = run.Run("tap Inspection", "type Name Jo Bloggs", "back", "tap Save and exit");
			Assert.Contains("activity IconBoardActivity", screen);
			var draft = Assert.Single(FormEntry.GetEntries(false));
			// The match starts at the closing ">" so any attributes on the inspector element don't
			// matter.
			Assert.Contains(">Jo Bloggs</inspector>", Instance(draft));

			screen = run.Run("tap Site inspection");
			// Because a draft exists, tapping the form asks whether to use a saved copy instead of
			// opening a new entry straight away.
			Assert.Contains("dialog \"Saved copies available\"", screen);
			// View saved lists the drafts, Open resumes the one chosen, and Inspection returns to
			// the page holding the name.
			screen = run.Run("tap View saved", "tap Site inspection", "tap Open", "tap Inspection");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[Answer] field \"Jo Bloggs\" hint \"Name\"", screen);
		}

		[Fact]
		public void SwipesAndTabsMoveBetweenPages()
		{
			using var run = OpenForm();
			var screen = run.Run("type Name Jo", "swipe left");
			Assert.Contains("[TitleText] label \"Parts used\"", screen);
			// The page shown after the swipe must not carry a null-reference error message.
			Assert.DoesNotContain("Object reference not set", screen);
			Assert.DoesNotContain("Inspector", screen);

			screen = run.Run("swipe right");
			// Going back a page keeps the answer already typed.
			Assert.Contains("[Answer] field \"Jo\" hint \"Name\"", screen);

			screen = run.Run("tap Evidence");
			Assert.Contains("[RowAddBtn] button \"Add part\"", screen);
			run.Run(AddPart);
			screen = run.Run("tap Inspection");
			Assert.Contains("[TitleText] label \"Inspector *\"", screen);
		}

		[Fact]
		public void RepeatGroup_AddsAnInstanceOnRequest_AndDeletesIt()
		{
			using var run = OpenForm();
			run.Run("type Name Jo", "swipe left");
			run.Run(AddPart);
			// Leaving the parts page offers to add an instance of the optional Person group before
			// passing it.
			var screen = run.Run("swipe left");
			Assert.Contains("dialog \"Add \"Person\"\"", screen);

			screen = run.Run("tap Yes");
			Assert.Contains("[Title] label \"People present > Person #1\"", screen);
			screen = run.Run("type Enter text Ann", "swipe left");
			// After each Person instance the form asks again, and No stops adding.
			Assert.Contains("Do you want to add another \"Person\"?", screen);
			run.Run("tap No", "back", "tap Save and exit");
			Assert.Contains("<pname>Ann</pname>", Instance(Assert.Single(FormEntry.GetEntries(false))));

			screen = run.Run("tap Site inspection", "tap View saved", "tap Site inspection", "tap Open", "tap Person");
			Assert.Contains("[Answer] field \"Ann\"", screen);
			// The X on the reopened Person instance asks for confirmation before deleting it.
			screen = run.Run("tap X");
			Assert.Contains("dialog \"Delete \"Person\"?\"", screen);
			screen = run.Run("tap Yes", "back", "tap Save and exit");
			// After deletion the saved XML has no pname element at all.
			Assert.DoesNotContain("<pname>", Instance(Assert.Single(FormEntry.GetEntries(false))));
		}

		[Fact]
		public void InvalidAnswersHoldThePage_WithTheirMessage()
		{
			using var run = OpenForm();
			var screen = run.Run("swipe left");
			// The toast gives the rule's message, a newline, then the field's title, and the page
			// does not change.
			Assert.Contains("toast \"An answer is required.\\nInspector\"", screen);
			Assert.Contains("[TitleText] label \"Inspector *\"", screen);

			screen = run.Run("type Name Jo", "type Enter a whole number 15", "swipe left");
			// 15 is outside the allowed 1 to 10 range, so the message shows and the page is held.
			Assert.Contains("Between 1 and 10 visits", screen);
			Assert.DoesNotContain("Parts used", screen);

			screen = run.Run("type Enter a whole number 2", "swipe left");
			Assert.Contains("[TitleText] label \"Parts used\"", screen);

			// the people group validates at the end of the form: its error page leads back to the field
			run.Run(AddPart);
			// The Person instance is added but its required name is left empty. Declining another
			// and swiping twice passes the last page and lands on the error page.
			screen = run.Run("swipe left", "tap Yes", "swipe left", "tap No", "swipe left", "swipe left");
			Assert.Contains("[TitleLeft] label \"Errors (1)\"", screen);
			// Each error row shows the field title, the message and a View button.
			Assert.Contains("[TitleLeft] label \"Name\"\n  [SubLeft] label \"An answer is required.\"\n  [Button] button \"View\"", screen);
			// View jumps straight to the page of the field in error.
			screen = run.Run("tap View");
			Assert.Contains("[Title] label \"People present > Person #1\"", screen);
			screen = run.Run("type Enter text Ann", "swipe left", "tap No", "swipe left");
			Assert.Contains("[EndDescription] label \"End of form\"", screen);
		}

		[Fact]
		public void ExitWithoutSaving_DeletesTheNewEntry()
		{
			using var run = OpenForm();
			var screen = run.Run("type Name Jo", "back");
			// Back from a new entry asks whether to quit, and Cancel returns to the page with the
			// answer kept.
			Assert.Contains("dialog \"Quit Site inspection?\"", screen);
			Assert.Contains("button \"Cancel\"", screen);

			screen = run.Run("tap Cancel");
			Assert.Contains("[Answer] field \"Jo\" hint \"Name\"", screen);

			screen = run.Run("back", "tap Exit without saving");
			Assert.Contains("dialog \"Confirm exit\"", screen);
			screen = run.Run("tap Yes, exit");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Empty(FormEntry.GetEntries(false));
			Assert.Empty(FormEntry.GetEntries(true));
			// No instance.xml is left anywhere under the run's files, so the new entry's folder
			// was removed with it.
			Assert.Empty(Directory.GetFiles(run.Files, "instance.xml", SearchOption.AllDirectories));
		}
		/// <summary>From the first page (inspector filled in) to the end page, declining the optional Person group.</summary>
		static string ToTheEnd(AppRun run)
		{
			// The swipe only succeeds when the first page is valid, which is why callers fill the
			// inspector name first.
			run.Run("swipe left");
			run.Run(AddPart);
			// From the parts page: swipe to the Person prompt, decline it, then swipe on to the
			// end page.
			var screen = run.Run("swipe left", "tap No", "swipe left");
			Assert.Contains("[EndDescription] label \"End of form\"", screen);
			return screen;
		}

		[Fact]
		public void Upload_CompletesTheEntry_AndTheServerReceivesIt()
		{
			using var run = OpenForm();
			run.Run("type Name Jo Bloggs", "type Enter a whole number 2");
			ToTheEnd(run);
			var screen = run.Run("tap Upload");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("toast \"Your data will upload when a connection is available.\"", screen);

			// Uploading moves the entry from the drafts to the completed list.
			var entry = Assert.Single(FormEntry.GetEntries(true));
			Assert.Empty(FormEntry.GetEntries(false));
			// The upload also writes a history record under the entry's id.
			Assert.NotNull(HistoryEntry.Get(entry.Id));
			var received = Assert.Single(run.ServerState.Entries.Values);
			Assert.Equal(entry.Id, received.Id);
			var xml = File.ReadAllText(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "submission.xml"));
			// The inspector and visits elements must sit next to each other in this order in the
			// submitted XML.
			Assert.Contains(">Jo Bloggs</inspector><visits>2</visits>", xml);
		}

		[Fact]
		public void SubmittedAnswers_UpdateTheBoundListRow_AndTheGlobalValue()
		{
			using var run = OpenForm();
			// Search box #4 filters the sites list, and checkbox #2 selects a York row, which
			// fills the town field.
			var screen = run.Run("type Name Jo Bloggs", "type SearchBox#4 york", "tap CheckBox#2");
			Assert.Contains("[Answer] field \"York\"", screen);
			// The text typed here becomes the status written back to the selected site row.
			run.Run("type Enter text Repaired");
			ToTheEnd(run);
			run.Run("tap Upload");
			Assert.Equal("Jo Bloggs", AppConfig.GlobalValues["lastInspector"]);
			// The last inspector is stored both in memory and in the user's globalvals.jsv file.
			Assert.Contains("lastInspector:Jo Bloggs", File.ReadAllText(Path.Combine(AppConfig.FileSystem.UserRoot, "globalvals.jsv")));

			screen = run.Run("tap Sites");
			Assert.Contains("[TitleLeft] label \"York pump station 1\" | [TitleRight] label \"Repaired\"", screen);
			// Only the selected row takes the new status; the other York station keeps "Closed".
			Assert.Contains("[TitleLeft] label \"York pump station 2\" | [TitleRight] label \"Closed\"", screen);
		}

		[Fact]
		public void UploadAndPrint_FillsTheTemplate_AndPrintsIt()
		{
			using var run = OpenForm();
			run.Run("type Name Jo Bloggs");
			var screen = ToTheEnd(run);
			Assert.Contains("[UploadAndPrintBtn] button \"Upload and print\"", screen);

			screen = run.Run("tap Upload and print");
			Assert.Contains("activity FormEntryPrintActivity", screen);
			// The print job carries the form's name.
			Assert.Equal("Site inspection", Assert.Single(Android.Headless.HeadlessAndroid.Printed));
			var entry = Assert.Single(FormEntry.GetEntries(true));
			// The generated template holds the answers. With no number typed, visits shows as 1.
			Assert.Contains("<p>Inspector: Jo Bloggs</p><p>Visits: 1</p>", File.ReadAllText(entry.GennedTemplatePath));
			Assert.Single(run.ServerState.Entries.Values);
		}

		[Fact]
		public void TextAndNumberFields_FilterKeys_AndFeedCalculations()
		{
			using var run = OpenForm();
			var screen = run.Run("type Name Jo Bloggs", "type Enter a whole number 2x.", "type Enter a number 12.5y");
			// Keys a whole-number field can't take are dropped: "2x." leaves "2", and the decimal
			// field keeps "12.5" from "12.5y".
			Assert.Contains("[Answer] field \"2\" hint \"Enter a whole number\"", screen);
			Assert.Contains("[Answer] field \"12.5\" hint \"Enter a number\"", screen);
			Assert.Contains("[TitleText] label \"Cost of 2 visits\"", screen);
			// The cost field multiplies visits by rate: 2 × 12.5 = 25.
			Assert.Contains("[Answer] field \"25\"", screen);

			run.Run("back", "tap Save and exit");
			var xml = Instance(Assert.Single(FormEntry.GetEntries(false)));
			// The calculated cost is saved with the answers it was derived from.
			Assert.Contains(">Jo Bloggs</inspector><visits>2</visits><rate>12.5</rate><cost>25</cost>", xml);
		}

		[Fact]
		public void ChoiceLists_SearchAndSelect_FromTheFormAndFromAList()
		{
			using var run = OpenForm();
			var screen = run.Run("type SearchBox#2 fi");
			Assert.Contains("[TitleLeft] label \"Fire\"", screen);
			// The search filters the list as typed: "fi" keeps Fire and hides Water.
			Assert.DoesNotContain("\"Water\"", screen);
			screen = run.Run("tap Fire", "type SearchBox#2 wat", "tap Water");
			// A second search keeps the earlier choice, so both Fire and Water end up checked.
			Assert.Contains("check [x] \"\"\n  [TitleLeft] label \"Fire\"\n  [CheckBox] check [x] \"\"\n  [TitleLeft] label \"Water\"", screen);

			screen = run.Run("type SearchBox#3 mech");
			Assert.Contains("[TitleLeft] label \"Mechanical\"", screen);
			screen = run.Run("tap CheckBox#4", "type SearchBox#4 harrogate pump station 1");
			Assert.Contains("[TitleLeft] label \"Harrogate pump station 1\"", screen);
			screen = run.Run("tap CheckBox#5");
			// Choosing a site fills the town and status fields from the list row.
			Assert.Contains("[Answer] field \"Harrogate\"", screen);
			Assert.Contains("[Answer] field \"Under repair\"", screen);

			run.Run("type Name Jo", "back", "tap Save and exit");
			var xml = Instance(Assert.Single(FormEntry.GetEntries(false)));
			// The multi-select is saved as its values separated by a space.
			Assert.Contains("<hazards>fire water</hazards>", xml);
			Assert.Contains("\">C2</category>", xml);
			// The saved site answer is the row's code, followed by the two derived fields.
			Assert.Contains("\">S03</site><sitezz2>Harrogate</sitezz2><sitezz3>Under repair</sitezz3>", xml);
		}

		[Fact]
		public void TableOfRepeatRows_RefusesThePageBelowItsMinimum_AndAddsARowOnItsOwnPage()
		{
			using var run = OpenForm();
			var screen = run.Run("type Name Jo", "tap Evidence", "swipe left");
			// Below the one-row minimum the page is refused with a toast, before any prompt for
			// the Person group.
			Assert.Contains("toast \"Parts used needs at least 1 entries.\"", screen);
			Assert.DoesNotContain("dialog", screen);

			screen = run.Run("tap Add part");
			// Add part opens the new row on a page of its own.
			Assert.Contains("[Title] label \"Parts used - NEW\"", screen);
			// the one row the minimum needs offers no delete
			Assert.DoesNotContain("button \"X\"", screen);
			screen = run.Run("type Enter text Bolt", "type Enter a whole number 3", "type Enter a number 2.5");
			// The amount is quantity times price: 3 × 2.5 = 7.5.
			Assert.Contains("[Answer] field \"7.5\"", screen);

			screen = run.Run("swipe right");
			// Back on the evidence page the table shows the column titles, then the row's values
			// in column order.
			Assert.Contains("label \"Amount\"\n  label \"Bolt\"\n  label \"3\"\n  label \"2.5\"\n  label \"7.5\"", screen);
			Assert.Contains("[TitleLeft] label \"Bolt\"", screen);
			// With the minimum met, the swipe now reaches the Person prompt.
			Assert.Contains("dialog \"Add \"Person\"\"", run.Run("swipe left"));

			run.Run("tap No", "back", "tap Save and exit");
			Assert.Contains("><item>Bolt</item><qty>3</qty><price>2.5</price><amount>7.5</amount></grid>", Instance(Assert.Single(FormEntry.GetEntries(false))));
		}
		[Fact]
		public void AFormWithoutItsPrintingTemplate_IsRefused()
		{
			using var run = new AppRun();
			run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in");
			// The form's print template is deleted from the downloaded files before the form is
			// opened.
			File.Delete(Assert.Single(Directory.GetFiles(run.Files, "inspection-print.html", SearchOption.AllDirectories)));

			var screen = run.Run("tap Site inspection");
			Assert.Contains("dialog \"An error occurred.\"", screen);
			Assert.Contains("Some data this form needs is missing. Please synchronise and try again.", screen);
			// The form refuses to open: no page button is shown and no draft is created.
			Assert.DoesNotContain("button \"Inspection\"", screen);
			Assert.Empty(FormEntry.GetEntries(false));
		}

		[Fact]
		public void Layout_RunsAgainWhenTheTreeChangesMidPass_AndOtherFailuresStillThrow()
		{
			// A fixed 100 × 100 root. The child's width comes from WidthFn, and calls counts how
			// many times WidthFn has run.
			var root = new VRootLayout { Flex = new FlexSettings { Width = 100, Height = 100 } };
			int calls = 0;
			var child = new VLayout { Flex = new FlexSettings { Height = 10 } };
			child.Flex.WidthFn = () =>
			{
				// The first call adds a sibling to the root mid-layout and throws "Collection was
				// modified". Every later call returns 40.
				if (calls++ > 0)
					return 40;
				root.Add(new VLayout { Flex = new FlexSettings { Width = 30, Height = 10 } });
				throw new InvalidOperationException("Collection was modified");
			};
			root.Add(child);
			// The test expects Layout to survive that exception and run again. The second pass
			// uses width 40, and the added sibling stays, so the root has 2 children.
			FlexEngine.Layout(root, false);
			Assert.Equal(40, child.Flex.Frame[UIRect.Width]);
			Assert.Equal(2, root.Count);

			// An InvalidOperationException with any other message is expected to reach the caller.
			child.Flex.WidthFn = () => throw new InvalidOperationException("broken");
			Assert.Throws<InvalidOperationException>(() => FlexEngine.Layout(root, false));
		}
	}
}
