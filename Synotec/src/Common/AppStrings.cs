/*
 * Supplies user-facing texts through one shared instance, Current, which a concrete subclass must
 * register with SetCurrent before any text is read. Each text property calls Get with its English
 * wording. Get checks the translation named in AppConfig.Settings and uses the calling property's
 * own name, via CallerMemberName, as the entry key. Translations are read lazily from a JSV file
 * in the app root on first need and replaced wholesale by StoreTranslationJsv.
 * GetTranslationNames, GetLanguageIndex and SetTranslation share one list ordering, so an index
 * chosen in a picker maps back to the same translation name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ServiceStack.Text;
using Synotec.Common.Utils;
using Synotec.Mobile;

namespace Synotec.Common
{
    /// <summary>
    /// The app's texts. Each property holds its English text; a translation chosen in the
    /// settings replaces it when it has an entry of the property's name. Translations come from
    /// the server as JSV of translation name to (entry name to text) and are kept in the app root.
    /// </summary>
    public abstract class AppStrings
    {
        /// <summary>
        /// Serves both as the settings value meaning that no translation applies and as the first
        /// name in the language list. Get never consults a stored translation under this name, so
        /// an "English" map in the file has no effect on any text.
        /// </summary>
        public const string DEFAULT_TRANSLATION = "English";

        /// <summary>
        /// Stays null until first read through Translations or until StoreTranslationJsv assigns
        /// it. Once set it stays cached for the life of the instance, so later changes to the file
        /// on disk are not seen by it.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> _translations;

        /// <summary>
        /// Assigned only through SetCurrent. Reading a text through Current before that
        /// dereferences null and throws NullReferenceException.
        /// </summary>
        public static AppStrings Current { get; private set; }

        public static void SetCurrent(AppStrings strings)
        {
            Current = strings;
        }

        /// <summary>
        /// Rebuilt on each access from AppConfig.FileSystem.AppRoot, so reading and writing both
        /// follow whatever root is configured at that moment.
        /// </summary>
        static string TranslationsPath => Path.Combine(AppConfig.FileSystem.AppRoot, "translations.jsv");

        Dictionary<string, Dictionary<string, string>> Translations
        {
            get
            {
                // Lazy load: the file is read and parsed at most once while the cache is empty. A
                // missing file gives an empty map, so every Get falls back to English until
                // StoreTranslationJsv supplies data.
                if (_translations == null)
                {
                    var path = TranslationsPath;
                    _translations = AppConfig.FileSystem.FileExists(path)
                        ? TypeSerializer.DeserializeFromString<Dictionary<string, Dictionary<string, string>>>(AppConfig.FileSystem.FileReadText(path, false))
                        : new Dictionary<string, Dictionary<string, string>>();
                }
                return _translations;
            }
        }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so Cancel looks up the
        /// entry "Cancel", and the English text is never used as a key. Renaming a property
        /// therefore silently orphans its existing translations.
        /// </summary>
        protected string Get(string english, [CallerMemberName] string name = null)
        {
            // The null-conditional lets Get run before settings exist; translation is then null
            // and the English text is returned.
            var translation = AppConfig.Settings?.CurrentTranslation;
            // The && chain short-circuits in order. With no translation chosen, or with English
            // chosen, Translations is never touched, so the file is not even loaded. Example: with
            // "French" selected and a French map holding Cancel but not Accept, Cancel returns the
            // French text while Accept falls back to "Accept". A null inner map, or an entry
            // failing HasValue, also falls back.
            if (translation.HasValue() && translation != DEFAULT_TRANSLATION && Translations.TryGetValue(translation, out var texts)
                && texts != null && texts.TryGetValue(name, out var text) && text.HasValue())
                return text;
            // Every miss lands here, so a partial translation shows a mix of translated and
            // English texts rather than blanks.
            return english;
        }

        /// <summary>
        /// The default (English) first, then the stored translations.
        /// </summary>
        public List<string> GetTranslationNames()
        {
            // English is always index 0, whatever the file holds, so index 0 always means no
            // translation.
            var names = new List<string> { DEFAULT_TRANSLATION };
            // Filtering out an English key keeps it from appearing twice; the others follow the
            // dictionary's enumeration order. Example: keys French, English, German give [English,
            // French, German].
            names.AddRange(Translations.Keys.Where(k => k != DEFAULT_TRANSLATION));
            return names;
        }

        /// <summary>
        /// IndexOf gives -1 when the setting is null or names a translation no longer stored, and
        /// Math.Max turns that into 0, i.e. English. Example: setting "Dutch" with only French
        /// stored gives -1, then 0. Unlike Get, this reads AppConfig.Settings without a null check,
        /// so settings must exist.
        /// </summary>
        public int GetLanguageIndex() => Math.Max(0, GetTranslationNames().IndexOf(AppConfig.Settings.CurrentTranslation));

        public void SetTranslation(int index)
        {
            // index must come from the same ordering GetTranslationNames produces. Outside 0 to
            // Count-1 the List indexer throws ArgumentOutOfRangeException before anything is
            // saved. Index 0 stores "English", which Get treats as no translation.
            AppConfig.Settings.CurrentTranslation = GetTranslationNames()[index];
            // Saving right away keeps the choice across restarts. Texts change on their next read,
            // because Get checks the setting on every call.
            AppConfig.Settings.Save();
        }

        public void StoreTranslationJsv(string jsv)
        {
            // Parses before writing, so if deserialisation throws, neither the cache nor the file
            // changes. A null parse result becomes an empty map. The whole set is replaced, not
            // merged: translations absent from jsv disappear from memory.
            _translations = TypeSerializer.DeserializeFromString<Dictionary<string, Dictionary<string, string>>>(jsv) ?? new Dictionary<string, Dictionary<string, string>>();
            // The raw jsv is written unchanged, in the same format the Translations getter parses
            // when the cache is next empty. The cache is already updated, so this instance does
            // not reread the file.
            AppConfig.FileSystem.FileWriteText(TranslationsPath, jsv, false);
        }

        /// <summary>
        /// Each property below calls Get on every read rather than once, so a translation switch or
        /// a newly stored translation shows the next time a text is fetched.
        /// </summary>
        public string Accept => Get("Accept");
        public string AcceptFirst => Get("Please accept the task first.");
        public string AccessingNFC => Get("Hold the tag against the back of the device...");
        public string AccountSuspendedMessage => Get("Your account has been suspended. Please contact your administrator.");
        public string ActionError => Get("The action could not be completed.");
        public string AddAnother => Get("Add another?");
        /// <summary>
        /// Get returns the stored text as is, so a translated entry must keep the same numbered
        /// placeholders, here {0}, to carry the same values.
        /// </summary>
        public string AddAnotherMessage => Get("Do you want to add another \"{0}\"?");
        public string AddGroup => Get("Add group");
        public string AddGroupMessage => Get("Do you want to add a new \"{0}\" group?");
        public string AddGroupTitle => Get("Add \"{0}\"");
        public string AddNewRow => Get("Add new row");
        /// <summary>
        /// Six placeholders, {0} to {5}, spread over four lines by \n. A translation replaces the
        /// whole pattern, line breaks included.
        /// </summary>
        public string AddressDisplay => Get("{0} {1}\n{2}\n{3} {4}\n{5}");
        public string Annotate => Get("Annotate");
        public string AnnotationMouseHint => Get("Click and drag to draw on the image.");
        public string AnnotationTouchHint => Get("Touch and drag to draw on the image.");
        public string AnswerInvalid => Get("The answer is invalid.");
        public string AnswerRequired => Get("An answer is required.");
        /// <summary>
        /// AppName goes through Get like every other text, so a translation holding an AppName
        /// entry changes the displayed name.
        /// </summary>
        public string AppName => Get("Synotec");
        public string ApplyingChanges => Get("Applying changes...");
        public string Assigned => Get("Assigned");
        public string AutoCompleteHint => Get("Type to search");
        public string AutoCompleteTask => Get("All activities are done. Do you want to complete the task?");
        public string AutoSaved => Get("Your changes were saved automatically.");
        public string BarcodeScannerError => Get("The barcode scanner could not be started.");
        public string BasicCamera => Get("Basic camera");
        public string BasicCameraHint => Get("The basic camera uses the device's own camera app. Do you want to use it?");
        public string CalibrationNeeded => Get("Compass calibration needed: move the device in a figure of eight.");
        public string Cancel => Get("Cancel");
        public string CannotOpenFile => Get("The file cannot be opened on this device.");
        public string CantPrintNoHtmlTemplate => Get("This form has no print template.");
        public string Caption => Get("Caption");
        public string Capture => Get("Capture");
        public string CaptureAudio => Get("Record audio");
        public string CaptureDrawing => Get("Capture drawing");
        public string CaptureImage => Get("Take photo");
        public string CaptureNew => Get("Capture new");
        public string CaptureVideo => Get("Record video");
        public string CapturingGPS => Get("Capturing GPS location...");
        public string ChangeLanguage => Get("Change language");
        public string ChangePassword => Get("Change password");
        public string ChangeUser => Get("Change user");
        public string CheckForUpdates => Get("Check for updates");
        public string CheckingForUpdates => Get("Checking for updates...");
        public string CheckingLocation => Get("Checking your location...");
        public string Choose => Get("Choose");
        public string ChooseFile => Get("Choose file");
        public string ChooseHint => Get("Choose...");
        public string ChooseImage => Get("Choose photo");
        public string ChooseOption => Get("Choose an option");
        public string ChooseSound => Get("Choose audio");
        public string ChooseVideo => Get("Choose video");
        public string ClaimBusy => Get("Claiming task...");
        public string ClaimFail => Get("The task could not be claimed.");
        public string ClaimRequired => Get("Please claim the task first.");
        public string ClaimSuccess => Get("The task is now yours.");
        public string ClaimTask => Get("Claim task");
        public string ClaimedAlready => Get("The task has already been claimed by someone else.");
        public string Clear => Get("Clear");
        public string ClearAll => Get("Clear all");
        public string ClearAnswer => Get("Clear answer");
        public string ClearHistory => Get("Clear history");
        /// <summary>
        /// The key is the property name, so this is looked up as "Color" even though the English
        /// fallback spells it "Colour".
        /// </summary>
        public string Color => Get("Colour");
        public string Company => Get("Company");
        public string Complete => Get("Complete");
        public string CompleteTask => Get("Complete task");
        public string CompletedAt => Get("Completed at");
        public string CompletedBy => Get("Completed by");
        public string Confirm => Get("Confirm");
        public string ConfirmDelete => Get("Confirm delete");
        public string ConfirmDeleteMessage => Get("Are you sure you want to delete this entry?");
        public string ConfirmExit => Get("Confirm exit");
        public string ConfirmExitHistoryMessage => Get("Do you want to stop viewing this entry?");
        public string ConfirmExitMessage => Get("Are you sure you want to exit? Unsaved changes will be lost.");
        public string ConfirmHistoryExit => Get("Close entry");
        public string ConfirmPassword => Get("Confirm password");
        public string ConfirmationPassword => Get("Confirmation password");
        /// <summary>
        /// Another case where key and wording differ: the entry is looked up as "Context", and
        /// "Organisation" is only the fallback text.
        /// </summary>
        public string Context => Get("Organisation");
        public string CouldNotCaptureAudio => Get("Audio could not be recorded.");
        public string CouldNotCaptureImage => Get("The photo could not be taken.");
        public string CouldNotCaptureVideo => Get("Video could not be recorded.");
        public string CouldNotChangePassword => Get("The password could not be changed.");
        public string CouldNotChooseAudio => Get("The audio file could not be chosen.");
        public string CouldNotChooseVideo => Get("The video could not be chosen.");
        public string CouldNotCropImage => Get("The image could not be cropped.");
        public string CouldNotDisplayImage => Get("The image could not be displayed.");
        public string CouldNotLogin => Get("Could not sign in. Please check your connection and try again.");
        public string CouldNotPlayAudio => Get("The audio could not be played.");
        public string CouldNotPlayVideo => Get("The video could not be played.");
        public string CreateNew => Get("Create new");
        public string CustomTileMalformedUrl => Get("The custom map tile address is not valid.");
        public string DataSourceUpdateError => Get("The list could not be updated: {0}");
        public string DataWillUpload => Get("Your data will upload when a connection is available.");
        public string DecimalHint => Get("Enter a number");
        public string Default => Get("Default");
        public string Delete => Get("Delete");
        public string DeleteGroupTitle => Get("Delete \"{0}\"?");
        public string DeleteRepeat => Get("Delete this group?");
        public string DemoNotAvailable => Get("The demo is not available at the moment.");
        public string DeviceLimitsMessage => Get("The device limit of your account has been reached.");
        public string Distance => Get("Distance");
        public string DocNoLongerAvailable => Get("This document is no longer available.");
        public string Done => Get("Done");
        public string DownloadAuthApp => Get("Download an authenticator app");
        public string Downloading => Get("Downloading...");
        public string DueBy => Get("Due by {0}");
        public string Edit => Get("Edit");
        public string EditRow => Get("Edit row");
        public string EmailAddress => Get("Email address");
        public string EmailHint => Get("name@example.com");
        public string EmailInvalid => Get("Please enter a valid email address.");
        public string EnableGPS => Get("Please turn on location services.");
        public string EndForm => Get("End of form");
        public string EnterCaption => Get("Enter a caption");
        public string EnterVerificationCode => Get("Enter verification code");
        public string ErrorOccurred => Get("An error occurred.");
        public string Errors => Get("Errors ({0})");
        public string ErrorsHint => Get("Tap an error to go to the question.");
        public string Exit => Get("Exit");
        public string ExitWithoutSaving => Get("Exit without saving");
        /// <summary>
        /// Days, hours and minutes each have their own entry, each with one {0} count, so a
        /// translation can word every unit separately.
        /// </summary>
        public string ExpiredSessionDays => Get("Your session expired after {0} days without use. Please sign in again.");
        public string ExpiredSessionHours => Get("Your session expired after {0} hours without use. Please sign in again.");
        public string ExpiredSessionMinutes => Get("Your session expired after {0} minutes without use. Please sign in again.");
        public string FailedToLoadColumn => Get("Failed to load column {0} of list {1}.");
        public string FailedToOpenDialer => Get("The phone dialer could not be opened.");
        public string FailedToOpenEmail => Get("The email app could not be opened.");
        public string FailedToOpenWeb => Get("The web page could not be opened.");
        public string FileCouldNotBeRetrieved => Get("The file could not be retrieved.");
        public string FileNotDownloaded => Get("The file has not been downloaded yet.");
        public string FileRemaining => Get("file remaining");
        public string Files => Get("Files");
        /// <summary>
        /// FileRemaining and FilesRemaining are separate singular and plural entries with no count
        /// placeholder in either.
        /// </summary>
        public string FilesRemaining => Get("files remaining");
        public string FilesToDownload => Get("{0} of {1} files to download");
        public string FilesToDownloadConfirm => Get("{0} of {1} files still need to be downloaded. Download them now?");
        public string FilesToDownloadTitle => Get("Files to download");
        public string Filter => Get("Filter");
        public string FilterAdd => Get("Add filter");
        public string FilterApply => Get("Apply");
        public string FilterBy => Get("Filter by");
        /// <summary>
        /// FilterClear and Clear share the English text "Clear" but are distinct keys, so a
        /// translation can word them differently.
        /// </summary>
        public string FilterClear => Get("Clear");
        public string FilterCn => Get("contains");
        public string FilterEq => Get("equals");
        public string FilterGt => Get("greater than");
        public string FilterGte => Get("greater than or equal to");
        public string FilterLt => Get("less than");
        public string FilterLte => Get("less than or equal to");
        public string FilterNcn => Get("does not contain");
        public string FilterNe => Get("does not equal");
        public string FilterOptions => Get("Filter options");
        public string FindAddress => Get("Find address");
        public string FindAddressCoords => Get("Finding the location of the address...");
        public string FindAddressCoordsFail => Get("The location of the address could not be found.");
        public string FindAddressFail => Get("The address could not be found.");
        public string FindingAddress => Get("Finding address...");
        public string FirstName => Get("First name");
        public string FirstTimeSetup => Get("Setting up for the first time...");
        public string ForgotPassword => Get("Forgot password?");
        public string FormEntryNoLongerAvailable => Get("This entry is no longer available.");
        public string FormEntryNotComplete => Get("This entry is not complete.");
        public string FormEntryPrintingCanceled => Get("Printing was cancelled.");
        public string FormEntryPrintingError => Get("Printing failed");
        public string FormEntryPrintingSuccess => Get("The entry was sent to the printer.");
        public string FormulaError => Get("A formula could not be evaluated.");
        public string GPS => Get("GPS");
        /// <summary>
        /// GPSDisplay, GPSDisplay1 and GPSDisplay2 take three, four and five placeholders. The
        /// digit suffix is not the count: GPSDisplay2 uses {0} to {4}.
        /// </summary>
        public string GPSDisplay => Get("Latitude: {0}\nLongitude: {1}\nAccuracy: {2}");
        public string GPSDisplay1 => Get("Latitude: {0}\nLongitude: {1}\nAltitude: {2}\nAccuracy: {3}");
        public string GPSDisplay2 => Get("Latitude: {0}\nLongitude: {1}\nAltitude: {2}\nAccuracy: {3}\nHeading: {4}");
        public string GPSError => Get("The GPS location could not be captured.");
        public string GPSSearching => Get("Searching for GPS signal...");
        public string GalleryImagesLeft => Get("You can add {0} more images.");
        public string GalleryMaxImages => Get("A maximum of {0} images can be added.");
        public string GeoJSONErrorMessage => Get("The map overlay could not be read: {0}");
        public string GetGPSLocation => Get("Get GPS location");
        public string GetMapLocation => Get("Pick on map");
        public string History => Get("History");
        public string HistoryEntry => Get("History entry");
        public string HistoryViewEndForm => Get("End of entry");
        public string IncompleteRequiredActivity => Get("Please complete the required activities first.");
        public string IntegerHint => Get("Enter a whole number");
        public string IntlPhoneHint => Get("+1 555 555 5555");
        /// <summary>
        /// Three placeholders, {0} to {2}. A translation must keep all three indexes to carry the
        /// same values.
        /// </summary>
        public string InvalidTimeForInterval => Get("{0} is not a valid time: minutes must be in steps of {1} ({2}).");
        public string InvalidVerificationCode => Get("The verification code is not valid.");
        public string IsRequiredFormat => Get("{0} is required.");
        public string Language => Get("Language");
        public string Languages => Get("Languages");
        public string LastName => Get("Last name");
        public string LastSyncedAt => Get("Last synced at {0}");
        public string LeftRight => Get("Swipe left or right to move between questions.");
        public string Loading => Get("Loading...");
        public string LoadingPercentage => Get("Loading {0}%");
        public string LocalPhoneHint => Get("Phone number");
        public string LogOut => Get("Log out");
        public string LogOutRequired => Get("Please log out and sign in again.");
        public string LogOutRequiredMessage => Get("Your details have changed. Please log out and sign in again.");
        public string LoginFailed => Get("Sign in failed.");
        public string LoginId => Get("Login id");
        public string Map => Get("Map");
        public string MapLocation => Get("Map location");
        public string MapLocations => Get("Map locations");
        public string MapPointHint => Get("Tap the map to choose a point.");
        public string MaximumFileSize => Get("The file is larger than the maximum of {0} MB.");
        public string MediaFilesExcluded => Get("{0} media files were left out.");
        public string MissingDataMessage => Get("Some data this form needs is missing. Please synchronise and try again.");
        public string MissingDataSourceMessage => Get("A list this screen needs is missing.");
        public string MissingOrInvalidPhoneNumber => Get("The phone number is missing or not valid.");
        public string MoreMatches => Get("Showing the first {0} matches. Type more to narrow the search.");
        public string NFCError => Get("The tag could not be read.");
        public string NFCTimeout => Get("No tag was found within {0} seconds.");
        public string NFCWriteSuccess => Get("The tag was written.");
        public string Navigate => Get("Navigate");
        public string New => Get("New");
        public string NewPassword => Get("New password");
        public string Next => Get("Next");
        public string NextDue => Get("Next due {0}");
        public string No => Get("No");
        public string NoFormsSaved => Get("There is nothing here yet.");
        public string NoResults => Get("No results in the first {0}.");
        public string NotAvailable => Get("N/A");
        public string NotesAndComments => Get("Notes and comments");
        public string NotesHint => Get("Add a note");
        public string OcrTextPlaceholder => Get("Recognised text");
        public string Ok => Get("OK");
        public string Open => Get("Open");
        public string OpenOrDelete => Get("Open or delete this entry?");
        public string Options => Get("Options");
        public string Other => Get("Other");
        public string Overdue => Get("Overdue");
        public string Overdues => Get("{0} overdue");
        public string OverlayNotSupported => Get("Overlays are not supported on this device.");
        public string Overview => Get("Overview");
        public string Password => Get("Password");
        public string PasswordMustBe6Long => Get("The password must be at least 6 characters long.");
        public string PasswordsMustMatch => Get("The passwords must match.");
        public string PendingUploadsTap => Get("Uploads are pending. Tap to synchronise.");
        public string PerformWithinImperial => Get("Perform within {0} ft");
        public string PerformWithinMetric => Get("Perform within {0} m");
        public string PickAColor => Get("Pick a colour");
        public string Play => Get("Play");
        public string PlayAudio => Get("Play audio");
        public string PlayVideo => Get("Play video");
        public string PleaseNote => Get("Please note");
        public string PleaseWait => Get("Please wait...");
        public string Print => Get("Print");
        public string ProcessingImage => Get("Processing image...");
        public string Quit => Get("Quit {0}?");
        public string Read => Get("Read");
        public string ReadTag => Get("Read tag");
        public string ReassignFail => Get("The task could not be reassigned.");
        public string ReassignGroupEmptyFail => Get("There is nobody to reassign the task to.");
        public string ReassignSuccess => Get("The task was reassigned.");
        public string ReassignTask => Get("Reassign task");
        public string ReassignTo => Get("Reassign to");
        public string ReceivingData => Get("Receiving data...");
        public string RecordingName => Get("Recording name");
        public string RecoveryFail => Get("The password reset could not be sent.");
        public string RecoveryMessage => Get("Enter your email address and we will send you a password reset.");
        public string RecoverySuccess => Get("A password reset has been sent to your email address.");
        public string RegisterFor2FA => Get("Register for two-factor authentication");
        public string Reject => Get("Reject");
        public string RejectReasonFirst => Get("Please enter a reason for rejecting first.");
        public string RejectReasonHint => Get("Reason for rejecting");
        public string RememberAnswers => Get("Remember answers");
        public string RepeatLimitHit => Get("No more can be added.");
        /// <summary>
        /// Two placeholders, {0} and {1}. Their order in the sentence may differ in a translation,
        /// as long as both indexes stay.
        /// </summary>
        public string RepeatMinReq => Get("{0} needs at least {1} entries.");
        public string Replace => Get("Replace");
        public string ReplaceBarcode => Get("Replace barcode");
        public string Reset => Get("Reset");
        public string RestMaxLengthError => Get("The response for {0} is longer than allowed.");
        public string Retake => Get("Retake");
        public string Route => Get("Route");
        public string SSOLoginFailed => Get("Single sign-on failed.");
        public string Save => Get("Save");
        public string SaveAndExit => Get("Save and exit");
        public string SaveChanges => Get("Save changes");
        public string SaveChangesAndPrint => Get("Save changes and print");
        public string SaveError => Get("The entry could not be saved.");
        public string Saved => Get("Saved");
        public string SavedChangePassword => Get("Your password has been changed.");
        public string SavedCopiedMsg => Get("There are saved copies of this form. Do you want to view them or create a new one?");
        public string SavedCopiesAvail => Get("Saved copies available");
        public string SavedForms => Get("Saved forms");
        public string Saving => Get("Saving...");
        public string Scale => Get("Scale");
        public string Scan => Get("Scan");
        public string ScanBarcode => Get("Scan barcode");
        public string ScreenCouldNotBeFound => Get("The screen could not be found.");
        public string ScreenIsEmpty => Get("{0} is empty.");
        public string ScreenNotAvailable => Get("This screen is not available.");
        public string Search => Get("Search");
        public string SeeDemo => Get("See demo");
        public string SelectStatus => Get("Select status");
        public string Send => Get("Send");
        public string Settings => Get("Settings");
        public string ShowScrollbars => Get("Show scrollbars");
        public string SignIn => Get("Sign in");
        public string SigningIn => Get("Signing in...");
        public string StartBy => Get("Start by {0}");
        public string Started => Get("Started");
        public string StartedAt => Get("Started at");
        public string Stop => Get("Stop");
        public string StopPlaying => Get("Stop playing");
        public string StopRecording => Get("Stop recording");
        public string Stretch => Get("Stretch");
        public string SyncFailed => Get("Synchronisation failed.");
        public string SyncNoPending => Get("Nothing is waiting to upload.");
        /// <summary>
        /// The bracketed pairs such as [form|forms] pass through Get untouched, as do {0} and {1}.
        /// A translation has to keep that bracket form, since the returned text is exactly what is
        /// stored.
        /// </summary>
        public string SyncPending => Get("{0} [form|forms] and {1} [file|files] waiting to upload.");
        public string SyncStatus => Get("Sync status");
        public string SynchronisationCompleted => Get("Synchronisation completed.");
        /// <summary>
        /// Same English text as SyncFailed, but a separate key, so the two can be translated
        /// differently.
        /// </summary>
        public string SynchronisationFailed => Get("Synchronisation failed.");
        public string SynchronisationFailedNoConn => Get("Synchronisation failed: no connection.");
        public string Synchronising => Get("Synchronising...");
        public string TapOnImageHint => Get("Tap the image to edit it.");
        public string TapOnImageHintViewOnly => Get("Tap the image to view it.");
        public string TaskDetails => Get("Task details");
        public string TaskNoLongerAvailable => Get("This task is no longer available.");
        /// <summary>
        /// The count 1 is part of the wording itself; TasksOutstanding, with {0}, covers other
        /// counts.
        /// </summary>
        public string TaskOutstanding => Get("1 task outstanding");
        public string TaskUpdates => Get("{0} tasks updated");
        public string Tasks => Get("Tasks");
        public string TasksNotFound => Get("No tasks found.");
        public string TasksOutstanding => Get("{0} tasks outstanding");
        public string TextHint => Get("Enter text");
        public string TwoFactorAuthentication => Get("Two-factor authentication");
        public string Unclaimed => Get("Unclaimed");
        public string Unknown => Get("Unknown");
        public string UpdatingPasswordOnServer => Get("Updating your password on the server...");
        public string UpgradeUserType => Get("Your user type does not allow this form. Please ask for an upgrade.");
        public string Upload => Get("Upload");
        public string UploadAndPrint => Get("Upload and print");
        public string UploadingFiles => Get("Uploading files");
        public string UserLimitsMessage => Get("The user limit of your organisation has been reached.");
        public string UserListBusy => Get("Loading users...");
        public string VerificationFailed => Get("Verification failed.");
        public string Version => Get("Version");
        public string View => Get("View");
        public string ViewFile => Get("View file");
        /// <summary>
        /// ViewNext and Next fall back to the same English word but are looked up under different
        /// names.
        /// </summary>
        public string ViewNext => Get("Next");
        public string ViewPrevious => Get("Previous");
        public string ViewSaved => Get("View saved");
        /// <summary>
        /// Input hints that are not prose, such as this prefix, EmailHint and IntlPhoneHint, still
        /// go through Get. A translation entry of the same name replaces them.
        /// </summary>
        public string WebAddressHint => Get("https://");
        public string WebDisplayInvalidUrl => Get("The web address is not valid.");
        public string WebNavigationFailed => Get("The page could not be loaded: {0}");
        public string WelcomeChangePassword => Get("Welcome! Please choose a new password.");
        public string WirelessSettings => Get("Wireless settings");
        public string Write => Get("Write");
        public string WriteTag => Get("Write tag");
        public string Yes => Get("Yes");
        public string YesDeleteIt => Get("Yes, delete it");
        public string YesExit => Get("Yes, exit");
        public string YourDetails => Get("Your details");
        /// <summary>
        /// A new text is added as one more property calling Get with its English wording. Its
        /// property name becomes the key that translation entries must use.
        /// </summary>
        public string YourLocation => Get("Your location");
    }
}
