/*
 * Loads the sample XForm into a FormController through FormLoader, then checks its logic, field
 * parameters, load errors, and a full walk with save and restore. AppFolder is the shared fixture.
 * It points the headless Android data folder and HOME into a temp folder, registers a file system
 * and logger, sets a user and provider, stores the Sites list, and writes the sample form as the
 * screen's layout with the list's Guid substituted. Every test in the NRosa collection shares one
 * AppFolder, and each Load builds a new controller over the same stored files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Headless;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using NRosa.Form.Api;
using NRosa.Model.Xform;
using NRosa.Core.Model;
using ODKCollect.Logic;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using Xunit;

namespace Synotec.Tests.NRosa
{
	/// <summary>A signed-in user's folder in a temp folder, with the Sites list and the sample form stored as a download leaves them.</summary>
	public sealed class AppFolder : IDisposable
	{
		/// <summary>
		/// Temp folder that Dispose deletes along with everything under it.
		/// </summary>
		readonly string _root = Directory.CreateTempSubdirectory("nrosa-").FullName;
		/// <summary>
		/// Fixed Guid for the Sites list, used both as the screen's data source and in place of the
		/// form's $list(Sites) reference.
		/// </summary>
		public static readonly Guid Sites = new Guid("51735173-0000-0000-0000-000000000001");
		public readonly FormScreen Screen = new FormScreen { Id = Guid.NewGuid(), ScreenKey = Guid.NewGuid(), DataSourceJsv = "[" + Sites + "]" };

		public AppFolder()
		{
			HeadlessAndroid.DataFolder = _root;
			// the runtime's HOME is the files folder; .NET reads SpecialFolder.Personal as HOME/Documents
			Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(HeadlessAndroid.DataFolder, "files", "Documents")).Parent.FullName);
			// The file system and logger are registered before AppConfig.Initialise runs, and the
			// user is set after it.
			AppConfig.IoC.Register<FileSystemBase>(new Droid.Abstraction.FileSystem(Android.App.Application.Context));
			AppConfig.IoC.Register<LoggerBase>(new Droid.Abstraction.Logger());
			AppConfig.Initialise();
			AppConfig.SetUser(new AppUser { Id = 1 });
			new Provider { Id = 1 }.Create();
			// Three rows, with Visits typed as a number; the third row's Visits cell is x, not a
			// number.
			DataSource.FromDownload(new DataSourceData { Id = Sites, ProviderId = 1, Name = "Sites", ExternalId = "sites", HeadersJsv = "[{Name:Id},{Name:Site},{Name:Town},{Name:Status},{Name:Visits,DataType:Number}]",
				ItemsJsv = "[{Data:[S01,Leeds 1,Leeds,Open,3]},{Data:[S02,York 1,York,Closed,5]},{Data:[S03,Leeds 2,Leeds,Open,x]}]" }, DateTime.UtcNow, 0);
			AppConfig.FileSystem.DirectoryCreate(Screen.DataDirectory);
			// The seed form names the list as $list(Sites), and swapping in the Guid links it to
			// the list stored above.
			AppConfig.FileSystem.FileWriteText(Screen.LayoutJsvPath, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed", "forms", "sample-form.xml")).Replace("$list(Sites)", Sites.ToString()), false);
		}

		/// <summary>
		/// Builds a new controller on each call. A null from LoadForm becomes an exception carrying
		/// the loader's ErrorMessage.
		/// </summary>
		public FormController Load(string instanceXmlPath = null, IWorker worker = null, List<KeyValue> fieldParams = null, bool readOnly = false)
		{
			var loader = new FormLoader();
			return loader.LoadForm(Screen, instanceXmlPath, fieldParams, Guid.NewGuid(), null, readOnly, worker) ?? throw new Exception(loader.ErrorMessage);
		}

		public void Dispose()
		{
			// Clears the current user before deleting the folder.
			AppConfig.SetUser(null);
			Directory.Delete(_root, true);
		}
	}

	/// <summary>
	/// Tests in this collection share one AppFolder instance, and xUnit runs them one after another
	/// rather than in parallel.
	/// </summary>
	[CollectionDefinition("NRosa")]
	public class NRosaCollection : ICollectionFixture<AppFolder> { }

	[Collection("NRosa")]
	public class SampleFormTests
	{
		readonly AppFolder _app;

		public SampleFormTests(AppFolder app) { _app = app; }

		[Fact]
		public void LogicRecomputesAfterAnAnswerChanges()
		{
			var fc = _app.Load();
			// The first step lands on a page of questions, so every prompt on it can be read by
			// data name.
			Assert.Equal(FormController.QUESTIONS_IN_RANGE, fc.StepToNextEvent());
			var q = fc.GetQuestionPrompts().ToDictionary(p => p.DataName);
			void Set(string name, IAnswerData value) => fc.SaveAnswer(q[name].FormIndex, value, false);
			string Text(string name) => q[name].AnswerText;

			Assert.True(q["inspector"].IsRequired);
			Assert.Equal(AnswerValidationResult.RequiredButEmpty, fc.ValidateAnswer(q["inspector"].FormIndex, null));
			Assert.True(q["cost"].IsReadOnly);
			Assert.False(q["rate"].IsReadOnly);
			Assert.Equal(AnswerValidationResult.ConstraintViolated, fc.ValidateAnswer(q["visits"].FormIndex, new IntegerData(11)));
			Assert.Equal("Between 1 and 10 visits", q["visits"].ConstraintText);
			// Switching language gives the French constraint message; the range still admits 10.
			fc.Language = "fra";
			Assert.Equal("Entre 1 et 10 visites", q["visits"].ConstraintText);
			Assert.Equal(AnswerValidationResult.OK, fc.ValidateAnswer(q["visits"].FormIndex, new IntegerData(10)));

			// reason becomes relevant, and then required, only after the second kind choice is
			// picked.
			Assert.False(fc.IsIndexRelevant(q["reason"].FormIndex));
			Set("kind", new SelectOneData(new Selection(q["kind"].SelectChoices[1])));
			Assert.True(fc.IsIndexRelevant(q["reason"].FormIndex));
			Assert.True(q["reason"].IsRequired);

			// cost is read-only and recomputed on each save: 4 × 2.5 = 10, then 4 × 3 = 12.
			Set("visits", new IntegerData(4));
			Set("rate", new DecimalData(2.5));
			Assert.Equal("10", Text("cost"));
			Set("rate", new DecimalData(3));
			Assert.Equal("12", Text("cost"));
			Set("inspector", new StringData("Jo"));
			// Labels render with the current answers, here in French after the earlier switch.
			Assert.Equal("Coût de 4 visites", q["cost"].LongText);
			// Jumping to the end and stepping back reaches the last question, whose label includes
			// the inspector answer.
			fc.JumpToIndex(FormIndex.CreateEndOfFormIndex());
			Assert.Equal(FormController.QUESTION_PROMPT, fc.StepToPreviousEvent());
			Assert.Equal("Coût total pour Jo: 12", fc.QuestionPrompt.LongText + ": " + fc.QuestionPrompt.AnswerText);

			// Picking a site fills sitezz2 and sitezz3 from that row's Town and Status cells, and
			// picking another row refreshes them.
			Set("site", new SelectOneData(new Selection(q["site"].SelectChoices.Single(c => c.Value() == "S02"))));
			Assert.Equal("York 1", Text("site"));
			Assert.Equal("York Closed", Text("sitezz2") + " " + Text("sitezz3"));
			Set("site", new SelectOneData(new Selection(q["site"].SelectChoices.Single(c => c.Value() == "S03"))));
			Assert.Equal("Leeds Open", Text("sitezz2") + " " + Text("sitezz3"));
		}

		[Fact]
		public void FieldParametersFillANewEntryAndReadOnlyModeLocksIt()
		{
			// Field parameters preset answers in a new entry and can be read as $PARAM1 from a
			// formula. Read-only mode locks even rate, which is normally editable.
			var fc = _app.Load(null, null, new List<KeyValue> { new KeyValue { Key = "inspector", Val = "Al" }, new KeyValue { Key = "visits", Val = "3" } }, true);
			fc.StepToNextEvent();
			var q = fc.GetQuestionPrompts().ToDictionary(p => p.DataName);
			Assert.Equal("Al 3 Al", q["inspector"].AnswerText + " " + q["visits"].AnswerText + " " + q["rate"].EvalFormula("$PARAM1"));
			Assert.True(q["rate"].IsReadOnly);
		}

		[Fact]
		public void ABrokenFormulaFailsTheLoadNamingIt()
		{
			var screen = new FormScreen { Id = Guid.NewGuid() };
			AppConfig.FileSystem.DirectoryCreate(screen.DataDirectory);
			// Dropping the right-hand operand of one constraint breaks it. The load then returns
			// null, and the error names that node's path.
			AppConfig.FileSystem.FileWriteText(screen.LayoutJsvPath, AppConfig.FileSystem.FileReadText(_app.Screen.LayoutJsvPath, false).Replace(". &gt; 0", ". &gt;"), false);
			var loader = new FormLoader();
			Assert.Null(loader.LoadForm(screen, null, null, Guid.NewGuid(), null, false, null));
			Assert.Contains("/data/p2/grid/qty", loader.ErrorMessage);
		}

		[Fact]
		public void WalkAnswerSaveAndRestore()
		{
			// The worker is handed to the controller, and after each table row is filled the loop
			// waits for it to be idle.
			using var worker = new BackgroundWorker("form");
			var fc = _app.Load(null, worker);
			var names = new[] { "Ann", "Bob", "Cy" };
			// bob keeps the index of the second person so it can be deleted later. done ensures no
			// prompt is answered twice.
			FormIndex bob = null;
			var deleted = false;
			var done = new HashSet<FormIndex>();
			IAnswerData One(FormEntryPrompt p, string value) => new SelectOneData(new Selection(p.SelectChoices.Single(c => c.Value() == value)));
			var answers = new Dictionary<string, Func<FormEntryPrompt, IAnswerData>>
			{
				["inspector"] = p => new StringData("Jo Smith"), ["visits"] = p => new IntegerData(4), ["rate"] = p => new DecimalData(12.5),
				["visitdate"] = p => new DateData(new DateTime(2026, 12, 1)), ["visittime"] = p => new TimeData(new DateTime(2026, 12, 1, 9, 30, 0)),
				["finished"] = p => new DateTimeData(new DateTime(2026, 12, 1, 10, 0, 0)), ["kind"] = p => One(p, "urgent"), ["reason"] = p => new StringData("Leak"),
				["hazards"] = p => new SelectMultiData(p.SelectChoices.Where(c => c.Value() != "water").Select(c => new Selection(c)).ToList()),
				["category"] = p => new SelectOneData(new Selection("C2")), ["site"] = p => One(p, "S02"), ["newstatus"] = p => new StringData("Repaired"),
				["location"] = p => new GeoPointData().Cast(new UncastData("53.9512 -1.07319 12 5")), ["code"] = p => new StringData("TAG-9"),
				["photo"] = p => new StringData("photo.jpg"), ["voice"] = p => new StringData("voice.m4a"), ["clip"] = p => new StringData("clip.mp4"),
				["doc"] = p => new StringData("plan.pdf"), ["sign"] = p => new StringData("sign.png"),
				["item"] = p => new StringData("Valve"), ["qty"] = p => new IntegerData(2), ["price"] = p => new DecimalData(3.5),
				["part"] = p => One(p, "Valve"), ["pname"] = p => new StringData(names[fc.LastRepeatCount]),
				["role"] = p => new SelectOneData(new Selection(p.SelectChoices[fc.LastRepeatCount % 2])),
			};
			// Answers a prompt once unless it is read-only, then jumps back so the walk's position
			// is unchanged.
			void Answer(FormEntryPrompt p)
			{
				if (p.IsReadOnly || !done.Add(p.FormIndex))
					return;
				var back = fc.FormIndex;
				fc.JumpToIndex(p.FormIndex);
				Assert.Equal(AnswerValidationResult.OK, fc.AnswerQuestion(answers[p.DataName](p), true));
				// The second person's index is recorded while LastRepeatCount is 1.
				if (p.DataName == "pname" && fc.LastRepeatCount == 1)
					bob = fc.FormIndex;
				fc.JumpToIndex(back);
			}

			Assert.Equal(FormController.FORM_START, fc.Event);
			// Walks every event to the end. Plain questions are answered, and repeat junctures add
			// people until three exist, after which the second is deleted once. Gallery prompts
			// get two images, and table prompts get one new row whose cells are answered in place.
			for (var ev = fc.StepToNextEvent(); ev != FormController.FORM_END; ev = fc.StepToNextEvent())
			{
				var prompt = fc.QuestionPrompt;
				if (ev == FormController.QUESTION_PROMPT && prompt.TableIndex == null)
					Answer(prompt);
				else if (ev == FormController.REPEAT_JUNCTURE && !deleted && fc.LastRepeatCount < names.Length)
					fc.NewRepeat();
				else if (ev == FormController.REPEAT_JUNCTURE && !deleted)
				{
					fc.JumpToIndex(bob);
					fc.DeleteRepeat();
					deleted = true;
					// Two people remain after the middle one is deleted.
					Assert.Equal(2, fc.LastRepeatGroupRepeatCount);
				}
				else if (prompt.IsGalleryWidget)
					fc.FormDef.PopulateGallery(prompt, new List<string> { "front.jpg", "back.jpg" }, "caption", "Site");
				else if (prompt.TableIndex != null)
				{
					var back = fc.FormIndex;
					fc.JumpToIndex(prompt.TableIndex);
					fc.NewRepeat();
					foreach (var cell in fc.GetQuestionPrompts())
						Answer(cell);
					fc.JumpToIndex(back);
					// Waits up to 5 seconds for the worker to finish its work on the new row.
					SpinWait.SpinUntil(() => !worker.IsBusy, 5000);
				}
			}
			// The first and third names remain, in order.
			Assert.Equal("Ann Cy", string.Join(" ", fc.Instance.GetRoot().GetChild("people", 0).GetChildrenWithName("person").Select(p => p.GetChild("pname", 0).GetValue().Value)));
			Assert.Equal("57", fc.Instance.GetElementForDataName("total").GetValue().Uncast().Value);

			// After post-processing, the visitor collects file answers in form order, with gallery
			// images after the single-file widgets. It also builds a history entry titled by the
			// inspector answer.
			fc.PostProcessInstance();
			var visitor = new FormAnswerVisitor(HistoryEntry.New(_app.Screen), fc, "inspector");
			var xml = fc.GetSubmissionXml(visitor);
			Assert.Equal("photo.jpg voice.m4a clip.mp4 plan.pdf sign.png front.jpg back.jpg", string.Join(" ", visitor.FileNames));
			var kind = visitor.HistoryEntry.Answers.Single(a => a.Name == "kind");
			Assert.Equal("Jo Smith: Kind of visit Urgent", visitor.HistoryEntry.DisplayTitle + ": " + kind.QuestionText + " " + kind.Value);
			// Writes the XML with the app's encryption setting and reloads it as the instance. A
			// plain serializing visitor must then produce the same XML.
			var path = Path.Combine(_app.Screen.DataDirectory, "entry.xml");
			AppConfig.FileSystem.FileWriteText(path, xml, AppConfig.UseEncryption);
			var restored = _app.Load(path);
			Assert.Equal(xml, restored.GetSubmissionXml(new XFormSerializingVisitor()));
			restored.StepToNextEvent();
			// The restored controller shows the labels of the saved choices.
			Assert.Equal("Urgent York 1", string.Join(" ", restored.GetQuestionPrompts().Where(p => p.DataName == "kind" || p.DataName == "site").Select(p => p.AnswerText)));
		}
	}
}
