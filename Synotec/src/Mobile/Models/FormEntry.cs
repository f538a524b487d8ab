/*
 * Represents one filled-in form, persisted as a row through DbHelper connections (attributes cover
 * both SQLite and LiteDB), with its XML and media kept as files under AppConfig.FormEntriesPath.
 * Loaders attach the FormScreen definition, which Icon, Answers, GennedTemplatePath,
 * TemplateGenerateKey and ToString read, so those members need it set first. Step results and the
 * result are stored as JSV strings and deserialized lazily into cached fields. Save inserts or
 * updates depending on IsNew, and Delete removes the row and then the entry's files. FromDownload
 * merges a server-sent entry into local storage and queues downloads for its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using LiteDB;
using ServiceStack.Text;
using ServiceStack.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Common.Utils;
using Synotec.Common;


namespace Synotec.Mobile.Models
{
	public class FormEntry : IDisplayable
	{
		/// <summary>
		/// Caches filled on first read by StepResults, Result and Answers and never cleared, so
		/// later changes to StepsJsv, ResultJsv or the submission XML are not seen through the same
		/// instance.
		/// </summary>
		private List<FormStepResult> _stepResults;
		private FormStepResult _result;
		private List<FormAnswer> _answers;

		[PrimaryKey, BsonId]
		public Guid Id { get; set; }
		public Guid ScreenKey { get; set; }
		public Guid FormId { get; set; }
		public int ProviderId { get; set; }
		public DateTime SavedDateTime { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime CompleteTime { get; set; }
		public string LastTemplateGenerateKey { get; set; }
		/// <summary>
		/// The form screen ETag the last print template was generated for.
		/// </summary>
		public string LastTemplateGenerateScreenEtag { get; set; }
		[Ignore, BsonIgnore]
		public string TemplateGenerateKey { get { return FormScreen.ETag + "|" + CompleteTime.AsETag (); } }

		/// <summary>
		/// True only when the stored key equals the current key, so an edited form definition or a
		/// new CompleteTime means the generated template must be rebuilt.
		/// </summary>
		public bool IsLastTemplateValid()
		{
			return LastTemplateGenerateKey == TemplateGenerateKey;
		}

		public bool IsComplete { get; set; }
		public Guid TaskId { get; set; }
		public int ActivitySeqNo { get; set; }
		public string EmailTo { get; set; }
		public string SaveText { get; set; }
		public string DisplayTitle { get; set; }
		public string StepsJsv { get; set; }
		public string ResultJsv { get; set; }
		/// <summary>
		/// Not persisted, so records loaded from the database have false here and Save will update
		/// them.
		/// </summary>
		[Ignore, BsonIgnore]
		public bool IsNew { get; set; }

		[Ignore, BsonIgnore]
		public string Icon 
		{ 
			// Falls back to the generic form icon when no definition is attached.
			get { return FormScreen != null ? FormScreen.Icon : SystemIcon.Form.ToString(); } 
		}

		[Ignore, BsonIgnore]
		public FormScreen FormScreen { get; set; }

		[Ignore, BsonIgnore]
		public List<FormStepResult> StepResults 
		{ 
			get 
			{ 
				// An empty JSV string gives null rather than an empty list, and nothing is cached,
				// so each read re-checks the string.
				if (string.IsNullOrEmpty (StepsJsv))
					return null;
				if (_stepResults == null) {
					_stepResults = TypeSerializer.DeserializeFromString<List<FormStepResult>> (StepsJsv); 
				}
				return _stepResults; 
			}
		}

		[Ignore, BsonIgnore]
		public FormStepResult Result 
		{ 
			get 
			{ 

				// Same lazy pattern as StepResults: null for empty JSV, otherwise deserialized
				// once and cached.
				if (string.IsNullOrEmpty (ResultJsv))
					return null;
				if (_result == null) {
					_result = TypeSerializer.DeserializeFromString<FormStepResult> (ResultJsv); 
				}
				return _result; 
			}
		}

		[Ignore, BsonIgnore]
		public string DataDirectory { get { return GetDataDirectory (Id); } }

		[Ignore, BsonIgnore]
		public string InstanceXmlPath { get { return Path.Combine (DataDirectory, "instance.xml"); } }

		[Ignore, BsonIgnore]
		public string SubmissionXmlPath { get { return Path.Combine (AppConfig.FormEntriesPath, Id + ".xml"); } }

		[Ignore, BsonIgnore]
		public string GennedTemplatePath { get { return Path.Combine (DataDirectory, Path.ChangeExtension(FormScreen.AppTemplateName, "html")); } }

		[Ignore, BsonIgnore]
		public List<FormAnswer> Answers 
		{
			get 
			{ 
				if (_answers == null) 
				{
					// Reads the submission XML, decrypting when AppConfig.UseEncryption is set,
					// and maps it onto FormScreen.Elements, so the definition must be attached
					// before the first read.
					var xml = AppConfig.FileSystem.FileReadText(SubmissionXmlPath, AppConfig.UseEncryption, false);
					_answers = FormEntryUtils.ProcessXmlIntoAnswers<FormAnswer>(FormScreen.Elements, xml);
				}
				return _answers;
			} 
		}
		
		public string SubHeading 
		{ 
			get 
			{ 
				return string.Empty;
			}
		}

		public string StartTimeDisplay()
		{
			var fmt = "dd-MMM-yyyy HH:mm:ss";
			// The provider's configured format replaces the default only when its DateFormat is
			// non-empty.
			if (!string.IsNullOrEmpty (AppConfig.Provider.Config.DateFormat)) {
				fmt = AppConfig.Provider.Config.GetDateTimeFormat ();
			}
			return StartTime.ToLocalTime ().ToString (fmt);
		}

		public string CompleteTimeDisplay()
		{
			var fmt = "dd-MMM-yyyy HH:mm:ss";
			if (!string.IsNullOrEmpty (AppConfig.Provider.Config.DateFormat)) {
				fmt = AppConfig.Provider.Config.GetDateTimeFormat ();
			}
			return CompleteTime.ToLocalTime ().ToString (fmt);
		}

		public override string ToString ()
		{
			// Builds two lines: the title (DisplayTitle, else the screen name), then the optional
			// SaveText plus a space and the local saved time, e.g. "Site check\nSaved <time>".
			var title = !string.IsNullOrEmpty (DisplayTitle) ? DisplayTitle : FormScreen.Name;
			var fmt = "dd-MMM-yyyy HH:mm:ss";
			if (!string.IsNullOrEmpty (AppConfig.Provider.Config.DateFormat)) {
				fmt = AppConfig.Provider.Config.GetDateTimeFormat ();
			}
			var br = "\n";
			var saveText = string.IsNullOrEmpty(SaveText) ? string.Empty : SaveText + " ";
			return title + br + saveText + SavedDateTime.ToLocalTime ().ToString (fmt);

		}

		public static string GetDataDirectory(Guid entryId)
		{
			return Path.Combine (AppConfig.FormEntriesPath, entryId.ToString ());
		}

		public static string GetFilePath(Guid entryId, string fileName)
		{
			// A null or empty name becomes "", which yields the data directory itself.
			if (!fileName.HasValue ())
				fileName = string.Empty;
			// Remove element name if it is there. Used to access files from within repeats.
			var fileNameParts = fileName.Split ('|');
			var fn = fileNameParts [0];
			// Check if file name is actually a url (image loaded from repeat) and return immediately.
			if (fn.IsValidUrl ())
				return fn;
			// A name like "photo.jpg|Element1" keeps only "photo.jpg" and resolves inside the
			// entry's data directory.
			return Path.Combine (GetDataDirectory (entryId), fn);
		}

		public static string GetFileUrl(Guid entryId, string fileName)
		{
			if (!fileName.HasValue ())
				fileName = string.Empty;
			// Remove element name if it is there. Used to access files from within repeats.
			var fileNameParts = fileName.Split ('|');
			var fn = fileNameParts [0];
			// Builds the server media URL from the API service URL, the current provider, the
			// entry and the bare file name; no local file is checked.
			return SharedUtils.GetEntryMediaUrl (AppConfig.StripAPIFromUrl(AppConfig.Settings.ApiServiceUrl), AppConfig.Provider.Id, entryId, fn);
		}

		public static string GetFilePathFromUrl(string url)
		{
			if (!url.HasValue() || AppConfig.Provider == null)
				return null;
			// Gets the provider's media URL prefix with an empty base so it can be found inside an
			// absolute URL.
			var urlBase = SharedUtils.GetEntryMediaUrl (string.Empty, AppConfig.Provider.Id, null, string.Empty);
			var baseIndex = SharedUtils.IndexAfter (url, urlBase);
			if (baseIndex < 0)
				return null;
			// The 36 characters at the index IndexAfter returns are parsed as the entry Guid, 36
			// being the length of a hyphenated Guid string.
			var entryIdStr = SharedUtils.SubstringSafe (url, baseIndex, 36);
			Guid entryId;
			if (baseIndex > 0 && Guid.TryParse (entryIdStr, out entryId)) {
				// Whatever follows the Guid, minus leading slashes, is the file name passed to
				// GetFilePath.
				var fileName = SharedUtils.SubstringSafe(url, baseIndex + 36)?.TrimStart('/');
				var filePath = FormEntry.GetFilePath (entryId, fileName);
				// Null is returned unless the file is present on this device, as well as for a
				// missing provider, an absent prefix, an index of zero or an unparsable Guid.
				if (!AppConfig.FileSystem.FileExists (filePath))
					return null;
				return filePath;
			}
			return null;
		}

		public static void DeleteIrrelevantMediaFiles(Guid entryId, List<string> relevantFileNames)
		{
			// Candidates exclude internal .xml, .jsv and .html files, so those are never deleted
			// here; matching against the kept names is an exact, case-sensitive Equals.
			var irrelevant = FormEntry.GetFileList (entryId, true).Where (f => 
				!relevantFileNames.Any (rf => rf.Equals (f)));
			var dataDir = GetDataDirectory (entryId);
			foreach (var file in irrelevant) {
				var filePath = Path.Combine (dataDir, file);
				AppConfig.FileSystem.FileDelete (filePath);
			}
		}

		public static bool IsInternalFileName(string fileName)
		{
			if (fileName.IsNullOrEmpty ())
				return false;
			// Extension checks are case-sensitive, so "data.XML" does not count as internal.
			return fileName.EndsWith (".xml") || fileName.EndsWith (".jsv") || fileName.EndsWith (".html");
		}

		/// <summary>
		/// Returns bare file names; listing errors are logged and the names collected so far are
		/// returned instead of throwing.
		/// </summary>
		public static List<string> GetFileList(Guid entryId, bool ignoreInternals = true)
		{
			var result = new List<string> ();
			var dataDir = GetDataDirectory (entryId);
			try {
				var files = AppConfig.FileSystem.DirectoryList (dataDir, false);
				if (files != null && files.Length > 0) {
					foreach (var f in files)
						if (!ignoreInternals || !IsInternalFileName (f))
							result.Add (Path.GetFileName (f));
				}
			} catch (Exception e) {
				AppConfig.Logger.Error (e.Message);
			}
			return result;
		}

		public FormEntryData ToDTO()
		{
			// Device and user come from the current AppConfig.User, not from the stored entry, and
			// an empty TaskId is sent as null.
			var dto = new FormEntryData {
				Id = Id,
				ScreenKey = ScreenKey,
				FormId = FormId,
				ProviderId = ProviderId,
				DeviceId = AppConfig.User.DeviceIdPlain,
				UserId = AppConfig.User.Id,
				Latitude = Latitude,
				Longitude = Longitude,
				StartTime = StartTime,
				CompleteTime = CompleteTime,
				EmailTo = EmailTo,
				TaskId = TaskId != Guid.Empty ? TaskId : null
			};
			// Deserialized fresh from ResultJsv instead of reusing the cached Result.
			if (!string.IsNullOrEmpty (ResultJsv))
				dto.StepResult = TypeSerializer.DeserializeFromString<FormStepResult> (ResultJsv);
			dto.XmlData = AppConfig.FileSystem.FileReadText (SubmissionXmlPath, AppConfig.UseEncryption, false);
			// Media names only, with internal files excluded by GetFileList's default.
			dto.FileNames = GetFileList (Id);
			return dto;
		}

		public static FormEntry Get(Guid entryId)
		{
			using(var conn = DbHelper.GetConnection())
			{
				var record = conn.Get<FormEntry>(entryId);
				if (record != null)
				{
					// FormScreen can still be null here if no definition with this FormId is
					// found.
					record.FormScreen = Screen.Get<FormScreen>(record.FormId);
				}
				return record;
			}
		}

		public static FormEntry New(int providerId, FormScreen defn)
		{
			// IsNew is true so the first Save inserts; StartTime begins at DateUtils.LongAgo.
			var entry = new FormEntry
			{
				Id = GuidComb.New(),
				ScreenKey = defn.ScreenKey,
				FormId = defn.Id,
				FormScreen = defn,
				ProviderId = providerId,
				IsComplete = false,
				IsNew = true,
				StartTime = DateUtils.LongAgo,
			};
			// Creates the data directory at once so media can be written before the entry is
			// saved.
			AppConfig.FileSystem.DirectoryCreate (entry.DataDirectory);
			return entry;
		}

		public static List<FormEntry> GetEntries(bool isComplete)
		{
			var records = new List<FormEntry>();
			using(var conn = DbHelper.GetConnection())
			{
				// Only stand-alone entries (no TaskId) with the requested completion state, newest
				// saved first.
				records.AddRange(conn.Collection<FormEntry>()
				                 .Find(e => e.IsComplete == isComplete && e.TaskId == Guid.Empty)
				                 .OrderByDescending(e => e.SavedDateTime));
			}
			var toRemove = new List<FormEntry>();
			foreach (var rec in records)
			{
				rec.FormScreen = Screen.Get<FormScreen>(rec.FormId);
				// Entries whose definition cannot be loaded are dropped from the result, not from
				// storage.
				if (rec.FormScreen == null)
					toRemove.Add (rec);
			}
			foreach (var rem in toRemove) {
				records.Remove (rem);
			}
			return records;
		}

		public static List<FormEntry> GetEntries(Guid screenKey, bool isComplete)
		{
			var records = new List<FormEntry>();
			if (screenKey == Guid.Empty)
				return records;
			// Every definition sharing the screen key is queried, so entries saved against older
			// definitions are included.
			var defns = Screen.GetAll<FormScreen>(screenKey);
			if (defns != null && defns.Count > 0)
			{
				using(var conn = DbHelper.GetConnection())
				{
					foreach(var defn in defns)
					{
						var entries = conn.Collection<FormEntry>()
							.Find(e => e.FormId == defn.Id 
							      && e.IsComplete == isComplete 
							      && e.TaskId == Guid.Empty)
							.OrderByDescending(e => e.SavedDateTime)
							.ToList();
						foreach (var entry in entries)
							entry.FormScreen = defn;
						records.AddRange(entries);
					}
				}
			}
			return records;
		}

		public static List<FormEntry> GetForFormKey(Guid formKey, bool isComplete)
		{
			using(var conn = DbHelper.GetConnection())
			{
				// Matches on ScreenKey, does not attach FormScreen and applies no ordering.
				return conn.Collection<FormEntry>().Find(e => 
					    e.ScreenKey == formKey
						&& e.IsComplete == isComplete 
			            && e.TaskId == Guid.Empty).ToList();
			}
		}

		/// <summary>
		/// Complete and incomplete entries of the form.
		/// </summary>
		public static List<FormEntry> GetForForm(Guid formId)
		{
			// Incomplete entries come first, then complete ones; task-linked entries are included
			// because this overload does not filter on TaskId.
			return GetForForm(formId, false).Concat(GetForForm(formId, true)).ToList();
		}

		/// <summary>
		/// Returns the same list GetEntries builds.
		/// </summary>
		public static IEnumerable<FormEntry> GetEntriesObservable(Guid screenKey, bool isComplete) => GetEntries(screenKey, isComplete);

		public static IEnumerable<FormEntry> GetEntriesObservable(bool isComplete) => GetEntries(isComplete);

		public static List<FormEntry> GetForForm(Guid formId, bool isComplete)
		{
			using(var conn = DbHelper.GetConnection())
			{
				// Unlike GetEntries, this keeps task-linked entries and leaves FormScreen unset.
				return conn.Collection<FormEntry>().Find(e => e.FormId == formId
			                             && e.IsComplete == isComplete).ToList();
			}
		}
		
		public static List<FormEntry> GetForTask(Guid taskId, int activitySeqNo)
		{
			using(var conn = DbHelper.GetConnection())
			{
				// Returns entries in either completion state for this task activity.
				return conn.Collection<FormEntry>().Find(e => e.TaskId == taskId && e.ActivitySeqNo == activitySeqNo).ToList();
			}
		}

		public void Save()
		{
			using(var conn = DbHelper.GetConnection())
			{
				if (IsNew)
					conn.Insert(this);
				else
					conn.Update(this);
				// Cleared after writing so any further Save on this instance updates the row.
				IsNew = false;
			}
		}

		public void Delete(bool clearDataFiles = true)
		{
			using(var conn = DbHelper.GetConnection())
			{
				conn.Delete(this);
			}
			// Marks the instance as new so a later Save would insert it again.
			IsNew = true;
			if (AppConfig.FileSystem.FileExists (SubmissionXmlPath)) {
				AppConfig.FileSystem.FileDelete (SubmissionXmlPath);
			}
			if (AppConfig.FileSystem.FileExists (InstanceXmlPath)) {
				AppConfig.FileSystem.FileDelete (InstanceXmlPath);
			}
			// With clearDataFiles false, media files stay and the directory is removed only once
			// it is empty.
			if (clearDataFiles) {
				AppConfig.FileSystem.DirectoryDelete (DataDirectory);
			} else {
				// At least delete the directory if it is empty.
				var files = AppConfig.FileSystem.DirectoryList (DataDirectory);
				if (files == null || files.Length == 0)
					AppConfig.FileSystem.DirectoryDelete (DataDirectory);
			}
		}


		public static FormEntry FromDownload(FormEntryData data, TaskActivity activity)
		{
			// Keep all existing.
			var entry = FormEntry.Get (data.Id);
			if (entry == null) {
				entry = new FormEntry ();
				entry.IsNew = true; 
			}
			entry.Id = data.Id;
			entry.ProviderId = data.ProviderId;
			entry.ScreenKey = data.ScreenKey;
			entry.FormId = data.FormId;
			entry.StepsJsv = data.StepsJsv;
			entry.TaskId = activity.TaskId;
			entry.ActivitySeqNo = activity.SeqNo;
			AppConfig.FileSystem.DirectoryCreate (entry.DataDirectory);
			// This is what we'll be referencing In future.
			entry.Save ();

			try {
				// Server XML goes to InstanceXmlPath, not SubmissionXmlPath; write errors are
				// logged and rethrown.
				AppConfig.FileSystem.FileWriteText (entry.InstanceXmlPath, data.XmlData, AppConfig.UseEncryption);
			} catch (IOException ioe)
			{
				AppConfig.Logger.Error("FormEntry.FromDownload", ioe, null, true);
				throw ioe;
			}
			// Putting enclosing folders of all files in the path is important for Android/Java.
			if (data.FileNames != null) {
				foreach (var fileName in data.FileNames) {
					var filePath = Path.Combine (entry.DataDirectory, fileName);
					// Names resolving outside the entry directory, such as "../other/x.jpg", are
					// logged and skipped; each accepted file is queued as a priority 2 download.
					if (!IsWithinDirectory (entry.DataDirectory, filePath)) {
						AppConfig.Logger.Error ("FormEntry.FromDownload: file name outside entry directory skipped: " + fileName);
						continue;
					}
					new Transfer {
						TransferType = TransferType.FormEntryFileDown,
						TypeId = entry.Id,
						ProviderId = entry.ProviderId,
						FilePath = filePath,
						Priority = 2
					}.Create ();
				}
			}

			return entry;
		}

		private static bool IsWithinDirectory(string directory, string path)
		{
			// Ending the base with one separator stops a sibling such as ".../abc2" from passing
			// as inside ".../abc"; the comparison is ordinal.
			var baseFull = Path.GetFullPath (directory).TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath (path);
			return full.StartsWith (baseFull, StringComparison.Ordinal);
		}


	}
}
