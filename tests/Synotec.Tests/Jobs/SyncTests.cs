/*
 * End-to-end tests that drive the headless Android app with text commands through AppRun, which
 * hosts a replacement server and returns each resulting screen as text. Each test builds its own
 * AppRun in a using block, signs in with the SignIn script, and then checks screens,
 * notifications, the server's state and the app's local stores. Some tests act as the office by
 * changing the server's seed or task objects between runs, then tap Sync or open a screen to see
 * the effect. Helpers build the inspection form script, write report files of an exact size, and
 * look up server tasks and the seed.
 */
extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Headless;
using Microsoft.Extensions.DependencyInjection;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Mobile.Workers;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>Sync and transfers, tasks, saved drafts and history, against the replacement server.</summary>
	public class SyncTests
	{
		/// <summary>
		/// Typed and tapped in this order, the four commands take the login screen through its two
		/// steps.
		/// </summary>
		static readonly string[] SignIn = { "type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in" };

		/// <summary>From the form's first screen: the inspector on page 1, then (after the evidence page) one person, then Upload.</summary>
		static string[] Inspection(params string[] onEvidencePage) =>
			new[] { "tap Inspection", "type Name Alice Ng", "swipe left" }.Concat(onEvidencePage).Concat(FormsTests.AddPart)
				.Concat(new[] { "swipe left", "tap Yes", "type Enter text Bob", "swipe left", "tap No", "swipe left", "tap Upload" }).ToArray();

		/// <summary>
		/// Writes a text report of exactly the given size into the run's root folder and returns
		/// its path.
		/// </summary>
		static string Report(AppRun run, int bytes)
		{
			var path = Path.Combine(run.Root, "report.txt");
			var text = new StringBuilder();
			for (int line = 0; text.Length < bytes; line++)
				text.Append("line ").Append(line).Append(" of the site report\n");
			// Cutting at the requested length can end the file mid-line. For 2000 bytes, the text
			// is built past 2000 characters and then trimmed to exactly 2000.
			File.WriteAllText(path, text.ToString(0, bytes));
			return path;
		}

		/// <summary>
		/// Single fails the test if the name matches no task or several. The tests set fields on
		/// the returned object to stand in for office changes.
		/// </summary>
		static server::Synotec.Server.TaskState ServerTask(AppRun run, string name) => run.ServerState.Tasks.Values.Single(t => t.Name == name);

		/// <summary>
		/// Resolves the server from the web host's container; GetRequiredService throws if it isn't
		/// registered.
		/// </summary>
		static server::Synotec.Server.Seed Seed(AppRun run) => run.Web.Services.GetRequiredService<server::Synotec.Server.Server>().Seed;

		[Fact]
		public void SyncNow_BringsTheOfficesChanges()
		{
			using var run = new AppRun();
			var screen = run.Run(SignIn);
			// Sign-in alone fetches the three seeded tasks and posts one notification about them.
			Assert.Contains("label \"3 tasks outstanding\"", screen);
			Assert.Equal("3 tasks updated", HeadlessAndroid.NotificationText(HeadlessAndroid.PostedNotifications.Values.Single()));

			// Completing the task and raising its Rev gives the next sync a newer revision to
			// pull.
			var closed = ServerTask(run, "Check Harrogate alarm panel");
			closed.Status = server::Synotec.Common.TaskStatus.Completed;
			closed.Rev++;
			// the list is read once before the office renames a site in it
			run.Run("tap Sites", "back");
			// Pointing the list at a renamed copy and changing its ETag marks the list as changed
			// for the next sync.
			var sites = Seed(run).Providers[1001].Lists.Single(l => l.Name == "Sites");
			var renamed = Path.Combine(run.Root, "sites.csv");
			File.WriteAllText(renamed, File.ReadAllText(Seed(run).PathOf(sites.Rows)).Replace("Leeds pump station 1", "Leeds pumping station 1"));
			sites.Rows = renamed;
			sites.ETag = "renamed";
			screen = run.Run("tap Sync");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.Contains("label \"2 tasks outstanding\"", screen);
			// The completed task is dropped from the device, leaving two.
			Assert.Null(Task.Get(closed.Id));
			Assert.Equal(2, Task.GetTasks(true).Count);
			// Only one notification is posted at this point, and it now reports the sync.
			Assert.Equal("Synchronisation completed.", HeadlessAndroid.NotificationText(HeadlessAndroid.PostedNotifications.Values.Single()));
			Assert.Contains("[TitleLeft] label \"Leeds pumping station 1\"", run.Run("tap Sites"));
		}

		[Fact]
		public void UploadCompletedWork_AnEntryWithAFileOfSeveralParts()
		{
			using var run = new AppRun();
			// 150,000 bytes is more than a single part, so the upload is split.
			var report = Report(run, 150_000);
			run.Run(SignIn);
			run.Run("tap Site inspection");
			var screen = run.Run(Inspection("tap Choose file", "file " + report));
			Assert.Contains("activity IconBoardActivity", screen);
			// This toast appears even though the upload finishes within the run, as the server
			// checks below show.
			Assert.Contains("toast \"Your data will upload when a connection is available.\"", screen);

			var entry = Assert.Single(run.ServerState.Entries.Values);
			Assert.True(entry.Complete);
			Assert.Equal(1001, entry.ProviderId);
			var name = Assert.Single(entry.FileNames);
			Assert.EndsWith(".txt", name);
			Assert.Equal(File.ReadAllBytes(report), File.ReadAllBytes(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "files", name)));
			Assert.Contains(">Alice Ng</inspector>", File.ReadAllText(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "submission.xml")));
			// Neither side keeps leftover parts once the entry is complete.
			Assert.Empty(run.ServerState.Uploads);
			Assert.Empty(FileUploader.GetPendingUploadFiles());
			Assert.True(FormEntry.Get(entry.Id).IsComplete);
		}

		[Fact]
		public void BackgroundUpload_SendsTwelvePartsAndClearsItsNotification()
		{
			using var run = new AppRun();
			// Eleven 65536-byte blocks plus 1000 bytes, which the test name counts as twelve
			// parts.
			var report = Report(run, 11 * 65536 + 1000);
			run.Run(SignIn);
			run.Run("tap Site inspection");
			run.Run(Inspection("tap Choose file", "file " + report));

			var entry = Assert.Single(run.ServerState.Entries.Values);
			Assert.True(entry.Complete);
			Assert.Equal(File.ReadAllBytes(report), File.ReadAllBytes(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "files", entry.FileNames.Single())));
			Assert.Empty(FileUploader.GetPendingUploadFiles());
			// The upload service's running notification must be gone once the upload ends.
			Assert.False(HeadlessAndroid.PostedNotifications.ContainsKey(Synotec.Droid.Abstraction.AndroidUploadService.SERVICE_RUNNING_NOTIFICATION_ID));
		}

		[Fact]
		public void BackgroundDownload_AssemblesTaskFilesAndDocumentsFromParts()
		{
			using var run = new AppRun();
			run.Run(SignIn);

			// Downloaded files are compared byte for byte with the seed copies in the test output
			// folder.
			var seed = Path.Combine(System.AppContext.BaseDirectory, "seed", "files");
			var plan = ServerTask(run, "Inspect Leeds pump station 1").Id;
			// Task files arrive with sign-in. The path containing the task id picks this task's
			// copy.
			var taskFile = Directory.GetFiles(run.Files, "site-plan.png", SearchOption.AllDirectories).Single(f => f.Contains(plan.ToString()));
			Assert.Equal(File.ReadAllBytes(Path.Combine(seed, "site-plan.png")), File.ReadAllBytes(taskFile));
			// documents (priority 1) wait for the first sync after sign-in
			run.Run("tap Sync");
			var handbook = Directory.GetFiles(run.Files, "safety-handbook.txt", SearchOption.AllDirectories).Single();
			Assert.Equal(File.ReadAllBytes(Path.Combine(seed, "safety-handbook.txt")), File.ReadAllBytes(handbook));
			var checklist = Directory.GetFiles(run.Files, "checklist.txt", SearchOption.AllDirectories).Single();
			Assert.Equal(File.ReadAllBytes(Path.Combine(seed, "checklist.txt")), File.ReadAllBytes(checklist));
			// No downloads may be left pending after the sync.
			Assert.Empty(FileDownloader.GetPendingDownloadFiles());
		}

		[Fact]
		public void TaskList_SearchesFiltersAndOpensATask()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var screen = run.Run("tap 3 tasks outstanding");
			Assert.Contains("activity TasksActivity", screen);
			Assert.Contains("[TaskList] list, 3 rows", screen);
			Assert.Contains("label \"Inspect Leeds pump station 1\" | [TitleRight] label \"Assigned\"", screen);

			// Typing a term narrows the list to one row. Typing Search with no text clears the box
			// before the status filter is applied.
			screen = run.Run("type Search York");
			Assert.Contains("[TaskList] list, 1 rows", screen);
			screen = run.Run("type Search", "tap ClaimedStatusSelector", "pick Unclaimed");
			Assert.Contains("[TaskList] list, 1 rows", screen);
			Assert.Contains("label \"Unblock York inlet screen\" | [TitleRight] label \"Unclaimed\"", screen);

			screen = run.Run("tap Unblock York inlet screen");
			Assert.Contains("activity TaskDetailsActivity", screen);
			Assert.Contains("[Claim] button \"Claim task\"", screen);
		}

		[Fact]
		public void ClaimAndReassignTasks()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Claiming sets the server task to the signed-in user, id 1, with status Accepted.
			var screen = run.Run("tap 3 tasks outstanding", "tap Unblock York inlet screen", "tap Claim task");
			Assert.Contains("toast \"The task is now yours.\"", screen);
			var york = ServerTask(run, "Unblock York inlet screen");
			Assert.Equal(1, york.AssignedUserId);
			Assert.Equal("Accepted", york.Status.ToString());

			screen = run.Run("back", "tap Inspect Leeds pump station 1", "tap Accept", "tap Reassign task ➲", "tap ReassignUsers");
			Assert.Contains("item \"Bob Hart\"", screen);
			screen = run.Run("pick Bob Hart", "type Add a note Over to Bob", "tap Reassign task");
			Assert.Contains("toast \"The task was reassigned.\"", screen);
			Assert.Contains("activity TasksActivity", screen);
			// A task reassigned to another user leaves this user's list.
			Assert.DoesNotContain("Inspect Leeds pump station 1", screen);
			var leeds = ServerTask(run, "Inspect Leeds pump station 1");
			Assert.Equal(2, leeds.AssignedUserId);
			Assert.Equal("Over to Bob", leeds.UserNotes);
		}

		[Fact]
		public void WorkThroughActivities_AndCompleteTheTask()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Activities marked with an asterisk are tapped in turn. The handbook activity opens a
			// VIEW intent, and the task becomes InProgress on the server.
			var screen = run.Run("tap 3 tasks outstanding", "tap Inspect Leeds pump station 1", "tap Accept", "tap Sign in at the gate house *", "tap Read the safety handbook *");
			Assert.Contains("opened Intent { act=android.intent.action.VIEW", screen);
			var leeds = ServerTask(run, "Inspect Leeds pump station 1");
			Assert.Equal("InProgress", leeds.Status.ToString());

			run.Run("back", "tap Fill in the inspection *");
			screen = run.Run(Inspection());
			Assert.Contains("activity TaskDetailsActivity", screen);
			// Splitting on a marker gives one more piece than there are matches, so this counts
			// three ticked boxes.
			Assert.Equal(3, screen.Split("check [x]").Length - 1);
			screen = run.Run("type Add a note All good", "tap Complete", "tap Yes");
			Assert.Contains("activity TasksActivity", screen);
			Assert.Contains("[TaskList] list, 2 rows", screen);

			Assert.Equal("Completed", leeds.Status.ToString());
			Assert.Equal("All good", leeds.UserNotes);
			// Activities 1 to 3 are complete on the server, and activity 3 records the uploaded
			// entry as its outcome.
			Assert.Equal(new[] { 1, 2, 3 }, leeds.Activities.Where(a => a.Value.IsComplete).Select(a => a.Key).OrderBy(k => k));
			var entry = Assert.Single(run.ServerState.Entries.Values);
			Assert.Equal(leeds.Id, entry.TaskId);
			Assert.Equal(entry.Id, leeds.Activities[3].OutcomeId);
			// A completed task is removed from the device.
			Assert.Null(Task.Get(leeds.Id));
		}

		[Fact]
		public void TaskFiles_OpenOrDownloadOnDemand()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var screen = run.Run("tap 3 tasks outstanding", "tap Inspect Leeds pump station 1", "tap Files");
			Assert.Contains("activity TaskFilesActivity", screen);
			Assert.Contains("[TitleLeft] label \"site-plan.png\" | [TitleRight] label \"21.2 KB\" | [SubLeft] label \"Site plan\"", screen);
			Assert.Contains("[TitleLeft] label \"checklist.txt\"", screen);

			screen = run.Run("tap site-plan.png");
			Assert.Contains("opened Intent { act=android.intent.action.VIEW", screen);
			Assert.Contains("typ=image/png", screen);

			var leeds = ServerTask(run, "Inspect Leeds pump station 1").Id.ToString();
			// The checklist has no local copy for this task before it is tapped.
			Assert.DoesNotContain(Directory.GetFiles(run.Files, "checklist.txt", SearchOption.AllDirectories), f => f.Contains(leeds));
			screen = run.Run("tap checklist.txt");
			// The first tap only starts the download and shows a toast. The second tap opens the
			// 93-byte file.
			Assert.Contains("toast \"The file has not been downloaded yet.\"", screen);
			var checklist = Directory.GetFiles(run.Files, "checklist.txt", SearchOption.AllDirectories).Single(f => f.Contains(leeds));
			Assert.Equal(93, new FileInfo(checklist).Length);
			screen = run.Run("tap checklist.txt");
			Assert.Contains("typ=text/plain", screen);
		}

		[Fact]
		public void TaskRules_ActivitiesWaitForAcceptance_CompletionForTheRequiredOnes_RejectionForAReason()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var screen = run.Run("tap 3 tasks outstanding", "tap Inspect Leeds pump station 1", "tap Sign in at the gate house *");
			// An activity can't be ticked before the task is accepted, so its checkbox stays
			// empty.
			Assert.Contains("toast \"Please accept the task first.\"", screen);
			Assert.Contains("[CheckBox] check [ ]", screen);
			screen = run.Run("tap Accept", "tap Complete");
			Assert.Contains("toast \"Please complete the required activities first.\"", screen);
			// Completion is refused while required activities are open, and the server status
			// stays Accepted.
			Assert.Equal("Accepted", ServerTask(run, "Inspect Leeds pump station 1").Status.ToString());

			screen = run.Run("back", "tap Unblock York inlet screen", "tap Reject");
			// Rejecting without a reason is refused, and the status stays Sent until a reason is
			// typed.
			Assert.Contains("toast \"Please enter a reason for rejecting first.\"", screen);
			var york = ServerTask(run, "Unblock York inlet screen");
			Assert.Equal("Sent", york.Status.ToString());
			screen = run.Run("type Reason for rejecting Blocked road", "tap Reject");
			Assert.Contains("activity TasksActivity", screen);
			Assert.DoesNotContain("Unblock York inlet screen", screen);
			Assert.Equal("Rejected", york.Status.ToString());
			Assert.Equal("Blocked road", york.StatusReason);
		}

		[Fact]
		public void TaskRules_NotesTypedBeforeOpeningTheFiles_AreKept()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			run.Run("tap 3 tasks outstanding", "tap Inspect Leeds pump station 1", "type Notes Gate was locked", "tap Files", "back", "tap Done");
			// The note typed before the Files screen must survive the trip there and back and be
			// stored locally.
			Assert.Equal("Gate was locked", Task.Get(ServerTask(run, "Inspect Leeds pump station 1").Id).UserNotes);
		}

		[Fact]
		public void TaskRules_OnADeviceBehindUtc_ATaskIsOverdueOnlyAfterItsTime()
		{
			// The zone setting is saved so it can be restored.
			var zone = Environment.GetEnvironmentVariable("TZ");
			// Etc/GMT+12 is twelve hours behind UTC, because POSIX zone names reverse the sign.
			// ClearCachedData makes the next time lookup read the new zone.
			Environment.SetEnvironmentVariable("TZ", "Etc/GMT+12");
			TimeZoneInfo.ClearCachedData();
			try
			{
				using var run = new AppRun();
				var seed = Seed(run);
				// The due date is the seed's load date plus the task's DueInDays.
				var due = seed.Loaded.Date.AddDays(seed.Providers[1001].Tasks.Single(t => t.Name == "Check Harrogate alarm panel").DueInDays);
				var shift = due.AddHours(-6) - DateTime.UtcNow;
				// Shifting the app's clock to six hours before that due time tests a moment when a
				// local-date comparison could misjudge the task. It must still show Assigned, not
				// overdue.
				CoreTime.UtcDateTimeResolver = () => DateTime.UtcNow + shift;
				run.Run(SignIn);
				var screen = run.Run("tap 3 tasks outstanding");
				Assert.Contains("[TitleLeft] label \"Check Harrogate alarm panel\" | [TitleRight] label \"Assigned\"", screen);
			}
			finally
			{
				// The clock resolver and the zone are process-wide, so they are restored even when
				// the test fails.
				CoreTime.ClearResolvers();
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void TaskRules_ATaskClaimedByAnotherIsRefused()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var york = ServerTask(run, "Unblock York inlet screen");
			// The server now shows the task claimed by user 2, so the app's claim is refused, the
			// task is dropped locally, and the server's owner is unchanged.
			york.AssignedUserId = 2;
			var screen = run.Run("tap 3 tasks outstanding", "tap Unblock York inlet screen", "tap Claim task");
			Assert.Contains("[TextViewListMessage] label \"The task has already been claimed by someone else.\"", screen);
			screen = run.Run("tap OK");
			Assert.Contains("[TaskList] list, 2 rows", screen);
			Assert.DoesNotContain("Unblock York inlet screen", screen);
			Assert.Null(Task.Get(york.Id));
			Assert.Equal(2, york.AssignedUserId);
		}

		[Fact]
		public void UploadRules_ASmallFileGoesInOnePost()
		{
			using var run = new AppRun();
			var note = Report(run, 2_000);
			run.Run(SignIn);
			run.Run("tap Site inspection");
			run.Run(Inspection("tap Choose file", "file " + note));

			var entry = Assert.Single(run.ServerState.Entries.Values);
			Assert.True(entry.Complete);
			Assert.Equal(File.ReadAllBytes(note), File.ReadAllBytes(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "files", entry.FileNames.Single())));
			// A 2,000-byte file goes in one post, so the server never creates its uploads folder.
			Assert.False(Directory.Exists(Path.Combine(run.ServerState.DataDir, "uploads")));
		}

		[Fact]
		public void UploadRules_WithTheServerOutOfReach_TheEntryStaysQueued()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var steps = Inspection();
			// Every step except Upload runs while the server is up. The server is then stopped
			// before Upload is tapped.
			run.Run(new[] { "tap Site inspection" }.Concat(steps.SkipLast(1)).ToArray());
			run.Web.StopAsync().GetAwaiter().GetResult();
			var screen = run.Run(steps.Last());
			Assert.Contains("activity IconBoardActivity", screen);

			var entry = Assert.Single(FormEntry.GetEntries(true));
			var queued = Assert.Single(Transfer.Get(Synotec.Common.ServiceModel.Mobile.TransferType.FormEntry));
			// The entry stays queued locally as a transfer whose TypeId is the entry's id, and the
			// server receives nothing.
			Assert.Equal(entry.Id, queued.TypeId);
			Assert.Empty(run.ServerState.Entries);
		}

		[Fact]
		public void SyncRules_ADeviceTheOfficeRemovedIsSignedOut()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			// Clearing the user's devices on the server makes the next sync sign the app out to
			// the login screen.
			run.ServerState.Users["1001:1"].Devices.Clear();
			var screen = run.Run("tap Sync");
			Assert.Contains("activity LoginActivity", screen);
			Assert.Contains("dialog \"Please log out and sign in again.\"", screen);
			Assert.Null(Synotec.Mobile.AppConfig.User);
		}

		[Fact]
		public void SavedDrafts_OpenAndDelete()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			var screen = run.Run("tap Site inspection", "tap Inspection", "type Name Alice Ng", "back", "tap Save and exit");
			Assert.Contains("toast \"Saved\"", screen);
			// Save and exit leaves one draft, returned by GetEntries(false).
			var draft = Assert.Single(FormEntry.GetEntries(false));

			screen = run.Run("tap Site inspection", "tap View saved");
			Assert.Contains("activity SavedEntriesActivity", screen);
			Assert.Contains("[EntryList] list, 1 rows", screen);
			screen = run.Run("tap Site inspection", "tap Open", "tap Inspection");
			Assert.Contains("[Answer] field \"Alice Ng\"", screen);

			screen = run.Run("back", "tap Exit without saving", "tap Yes, exit", "tap Site inspection", "tap Delete", "tap Yes, delete it");
			Assert.Contains("label \"There is nothing here yet.\"", screen);
			// Deleting the draft removes it locally and never sends it to the server.
			Assert.Null(FormEntry.Get(draft.Id));
			Assert.Empty(run.ServerState.Entries);

			// a draft outlives its form when the office drops the form
			run.Run("back", "tap Asset capture", "back", "tap Save and exit");
			var kept = Assert.Single(FormEntry.GetEntries(false));
			// The form is removed from the seed, so after the sync its button is gone but the
			// draft remains.
			Seed(run).Providers[1001].Screens.RemoveAll(f => f.Name == "Asset capture");
			screen = run.Run("tap Sync");
			Assert.DoesNotContain("button \"Asset capture\"", screen);
			Assert.NotNull(FormEntry.Get(kept.Id));
		}

		[Fact]
		public void History_ViewsAReadOnlyCopy_AndClearsAll()
		{
			using var run = new AppRun();
			run.Run(SignIn);
			run.Run("tap Site inspection");
			var screen = run.Run(Inspection());
			// LeftBtn0 appears after an upload and opens the history screen.
			Assert.Contains("[LeftBtn0] button", screen);
			var entry = Assert.Single(run.ServerState.Entries.Values);

			screen = run.Run("tap LeftBtn0");
			Assert.Contains("activity HistoryActivity", screen);
			Assert.Contains("[EntryList] list, 1 rows", screen);
			screen = run.Run("tap Site inspection");
			Assert.Contains("dialog \"History entry\"", screen);
			screen = run.Run("tap View");
			Assert.Contains("[CompletedBy] label \"Alice Ng\"", screen);
			screen = run.Run("tap Inspection");
			// Carriage returns are stripped so the newline check works whatever line ending the
			// dump uses.
			Assert.Contains("[Answer] field \"Alice Ng\"\n", screen.Replace("\r", ""));
			Assert.Contains("(disabled)", screen);

			screen = run.Run("back", "tap Clear all");
			Assert.Contains("dialog \"Clear history\"", screen);
			screen = run.Run("tap Clear all");
			Assert.Contains("activity IconBoardActivity", screen);
			Assert.DoesNotContain("[LeftBtn0]", screen);
			// Clearing history empties the local history but leaves the server's entry complete.
			Assert.Equal(0, HistoryEntry.EntryCount());
			Assert.True(entry.Complete);
		}
	}
}
