/*
 * Drives the headless app through the capture fields of two seeded forms and checks what reaches
 * the screen, the saved draft and the fake server. Each test starts with Open, which signs in and
 * lands on the capture page. Picture writes image files into the run's root folder, and the
 * scripted camera, gallery and file commands hand those paths back to the waiting field.
 * SaveAndExit and Instance then read the draft's instance XML, whose answers are the file names
 * checked in the entry's DataDirectory. Some tests turn off static HeadlessAndroid switches for
 * permissions, GPS or NFC and turn them back on in finally blocks, because later tests expect the
 * defaults.
 */
using System.IO;
using System.Linq;
using System.Text;
using Android.Headless;
using SkiaSharp;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>
	/// Photos, drawings, codes, tags, media and files, on the Evidence page of "Site inspection"
	/// and the single page of "Asset capture" in the seed.
	/// </summary>
	public class CaptureTests
	{
		/// <summary>Signs alice in and opens a new entry of the form at its capture page.</summary>
		static AppRun Open(string form)
		{
			var run = new AppRun();
			run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in", "tap " + form);
			// Checking the form's name label makes a failed sign-in or a wrong tap fail here, not
			// inside the test that called Open.
			Assert.Contains("[FormName] label \"" + form + "\"", run.Screen);
			// "Site inspection" reaches its capture page through the Evidence tab. Any other form
			// gets there with one swipe left from its first page.
			Assert.Contains("activity FormActivity", run.Run(form == "Site inspection" ? "tap Evidence" : "swipe left"));
			return run;
		}

		/// <summary>A picture file as a camera or the gallery hands it over; with text, black writing on white.</summary>
		static string Picture(AppRun run, string name, string text = null)
		{
			using var bitmap = new SKBitmap(640, 160);
			using (var canvas = new SKCanvas(bitmap))
			{
				// Without text the image is a plain steel-blue fill. With text it is white, so the
				// black writing stands out for the crop and OCR tests.
				canvas.Clear(text == null ? SKColors.SteelBlue : SKColors.White);
				using var font = new SKFont(SKTypeface.Default, 64);
				using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
				// The text starts 30 px in, on a baseline at y 100 in a 64-point font, so it fits
				// inside the 160-pixel height.
				if (text != null)
					canvas.DrawText(text, 30, 100, font, paint);
			}
			// The file goes under run.Root, so a later "camera", "gallery" or "file" command can
			// hand its path to the app.
			var path = Path.Combine(run.Root, name);
			// The format follows the name: ".png" encodes PNG, and any other name encodes JPEG at
			// quality 90.
			File.WriteAllBytes(path, bitmap.Encode(name.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90).ToArray());
			return path;
		}

		/// <summary>Leaves the form with Save and exit, and returns the saved draft.</summary>
		static FormEntry SaveAndExit(AppRun run)
		{
			// Back brings up the quit dialog, and its Save and exit button must return to the icon
			// board before the draft is read.
			Assert.Contains("activity IconBoardActivity", run.Run("back", "tap Save and exit"));
			// GetEntries(false) lists unfinished entries, and GetEntries(true) holds the uploaded
			// ones in the upload tests. Exactly one draft is expected here.
			return Assert.Single(FormEntry.GetEntries(false));
		}

		/// <summary>
		/// The tests pull answers out of this raw XML by splitting on an element's opening and
		/// closing tags.
		/// </summary>
		static string Instance(FormEntry entry) => File.ReadAllText(entry.InstanceXmlPath);

		static bool HasInk(string png)
		{
			using var bitmap = SKBitmap.Decode(png);
			// A pixel counts as ink only if its red is below 128 and it is not fully transparent.
			// White or transparent pixels fail the test, so a blank canvas gives false.
			return bitmap.Pixels.Any(p => p.Red < 128 && p.Alpha > 0);
		}

		[Fact]
		public void PhotoField_TakenWithAFix_IsGeotagged_AndUploadsWithTheEntry()
		{
			using var run = Open("Site inspection");
			var photo = Picture(run, "photo.jpg");
			// Take photo hands the capture to an external camera intent, and the run stays waiting
			// until the next command answers it.
			var screen = run.Run("tap Take photo");
			Assert.Contains("waiting for an answer: Intent { act=android.media.action.IMAGE_CAPTURE }", screen);

			// The fix is set before the camera returns, and the geotag label shows it with six
			// decimals: 53.8 becomes 53.800000.
			screen = run.Run("gps 53.8 -1.55", "camera " + photo);
			Assert.Contains("[GeoText] label \"53.800000 -1.550000\"", screen);
			Assert.Contains("[InfoText] label \"Tap the image to edit it.\"", screen);

			// Parts used needs one row before the evidence page can be left.
			run.Run(FormsTests.AddPart);
			// The inspector name is required on the first page. After filling it, the test returns
			// to Evidence, swipes to the people prompt, declines it and swipes to the end page.
			run.Run("tap Inspection", "type Name Jo Bloggs", "tap Evidence", "swipe left", "tap No", "swipe left");
			screen = run.Run("tap Upload");
			Assert.Contains("toast \"Your data will upload when a connection is available.\"", screen);
			var entry = Assert.Single(FormEntry.GetEntries(true));
			var xml = File.ReadAllText(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "submission.xml"));
			var answer = xml.Split("<photo>")[1].Split("</photo>")[0];
			// The uploaded answer has the form "file|lat lon 0 0 0". Here that is a .jpg name
			// followed by "|53.8 -1.55 0 0 0".
			Assert.EndsWith(".jpg|53.8 -1.55 0 0 0", answer);
			// The part before the pipe must exist in the server's files folder, which shows the
			// photo was uploaded with the entry and not just named in it.
			Assert.True(File.Exists(Path.Combine(run.ServerState.EntryDir(1001, entry.Id), "files", answer.Split('|')[0])));
		}

		[Fact]
		public void InAppCamera_WithTheOverlay_RetakesThenReturnsThePhoto()
		{
			using var run = Open("Asset capture");
			var photo = Picture(run, "aligned.jpg");
			// the camera is refused once: the form stays
			HeadlessAndroid.GrantPermissions = false;
			try
			{
				// The #2 suffix picks the second control with that label. With permission refused,
				// the app stays on the form and opens no camera.
				Assert.Contains("activity FormActivity", run.Run("tap Take photo#2"));
			}
			finally
			{
				// GrantPermissions is static, so it is turned back on even when the assertion
				// fails. Otherwise it would stay off for the rest of the tests.
				HeadlessAndroid.GrantPermissions = true;
			}
			var screen = run.Run("tap Take photo#2");
			Assert.Contains("activity ImageCaptureActivity", screen);

			// The camera command feeds the preview, and CaptureBtn freezes a shot, which replaces
			// the shutter with a Retake button.
			screen = run.Run("camera " + photo, "tap CaptureBtn");
			Assert.Contains("[RetakeBtn] button \"Retake\"", screen);
			screen = run.Run("tap Retake");
			// After Retake the shutter button is back with an empty label, and no Retake is left
			// on screen.
			Assert.Contains("[CaptureBtn] button \"\"", screen);
			Assert.DoesNotContain("Retake", screen);

			screen = run.Run("tap CaptureBtn", "tap Done");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[InfoText] label \"Tap the image to edit it.\"", screen);
			var entry = SaveAndExit(run);
			var name = Instance(entry).Split("<aligned>")[1].Split("</aligned>")[0];
			Assert.EndsWith(".jpg", name);
			// The answer is only a file name, and the file itself sits in the entry's
			// DataDirectory.
			Assert.True(File.Exists(Path.Combine(entry.DataDirectory, name)));
		}

		[Fact]
		public void GallerySection_AddsPickedAndTakenPhotos_AsCaptionedRows()
		{
			using var run = Open("Site inspection");
			var picked = Picture(run, "picked.jpg");
			var screen = run.Run("tap Choose");
			// Tapping Choose shows the six-image limit as a toast.
			Assert.Contains("toast \"A maximum of 6 images can be added.\"", screen);
			screen = run.Run("gallery " + picked);
			// Each image added to the gallery section asks for a caption before the row is
			// created.
			Assert.Contains("dialog \"Caption\"", screen);
			screen = run.Run("type TextInputResponse Front gate", "tap OK");
			Assert.Contains("label \"Front gate\"", screen);

			screen = run.Run("tap Capture", "camera " + Picture(run, "taken.jpg"), "type TextInputResponse Back gate", "tap OK");
			Assert.Contains("label \"Back gate\"", screen);

			// Tapping a row by its caption opens that repeat with the caption editable and a
			// delete button.
			screen = run.Run("tap Front gate");
			Assert.Contains("[Answer] field \"Front gate\"", screen);
			Assert.Contains("[DeleteRepeatBtn] button \"X\"", screen);

			var xml = Instance(SaveAndExit(run));
			// Splitting on "<pics" gives one more piece than there are matches, so two rows give
			// three pieces.
			Assert.Equal(2, xml.Split("<pics").Length - 1);
			// In each row the caption element comes straight after its picture element.
			Assert.Contains("</picture><caption>Front gate</caption>", xml);
			Assert.Contains("</picture><caption>Back gate</caption>", xml);
		}

		[Fact]
		public void SectionImage_OpensFullScreen()
		{
			using var run = Open("Asset capture");
			var screen = run.Run("tap Image");
			// The section's image opens full screen, titled with the section name, "Identity".
			Assert.Contains("activity ImageDisplayActivity", screen);
			Assert.Contains("[Title] label \"Identity\"", screen);
			Assert.Contains("[Image] image", screen);

			Assert.Contains("activity FormActivity", run.Run("back"));
		}

		[Fact]
		public void CropBeforeOcr_CancelLeavesTheFieldEmpty()
		{
			using var run = Open("Asset capture");
			var plate = Picture(run, "plate.png", "PUMP 4471");
			// Picking an image for the OCR field goes to the crop screen first, before anything is
			// recognised.
			var screen = run.Run("tap Choose photo", "gallery " + plate);
			Assert.Contains("activity ImageCropActivity", screen);
			Assert.Contains("[Title] label \"Rating plate\"", screen);
			Assert.Contains("[ResetBtn] button \"Reset\"", screen);

			screen = run.Run("tap Cancel");
			Assert.Contains("activity FormActivity", screen);
			// Cancelling the crop discards the image, so no recognised-text field appears and the
			// capture button is offered again.
			Assert.DoesNotContain("[Text] field", screen);
			Assert.Contains("[CaptureBtn] button \"Take photo\"", screen);
			// The fake server creates server/ocr only when it receives an OCR request, so its
			// absence shows no request was sent.
			Assert.False(Directory.Exists(Path.Combine(run.Root, "server", "ocr")), "nothing went to the server");
		}

		[Fact]
		public void Sketch_DrawnOnABlankCanvas_ThenDrawnOver_IsSavedAsTheAnswer()
		{
			using var run = Open("Asset capture");
			var screen = run.Run("tap Capture new");
			Assert.Contains("activity SketchCaptureActivity", screen);
			Assert.Contains("[AnnoBtn] button \"Annotate\"", screen);

			// Leaving the sketch screen with back stores the drawing and returns to the form
			// without any save step.
			screen = run.Run("draw DrawArea", "back");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[InfoText] label \"Tap the image to edit it.\"", screen);
			// The draft and its PNG already exist before Save and exit, because returning from the
			// sketch writes them.
			var entry = Assert.Single(FormEntry.GetEntries(false));
			var first = Assert.Single(Directory.GetFiles(entry.DataDirectory, "*.png"));

			// Image#2 is the second image control on the page, the sketch just made. Tapping it
			// reopens the sketch for drawing over.
			screen = run.Run("tap Image#2");
			Assert.Contains("[SketchTitle] label \"Sketch\"", screen);
			run.Run("draw DrawArea", "back");
			entry = SaveAndExit(run);
			var name = Instance(entry).Split("<sketch>")[1].Split("</sketch>")[0];
			Assert.EndsWith(".png", name);
			// After the second drawing the answer names a new file, and the first file is deleted,
			// so one sketch answer owns one PNG.
			Assert.NotEqual(Path.GetFileName(first), name);
			Assert.False(File.Exists(first));
			Assert.True(HasInk(Path.Combine(entry.DataDirectory, name)));
		}

		[Fact]
		public void Signature_IsSavedAsATimestampedPng_AndCanBeCleared()
		{
			using var run = Open("Site inspection");
			// Clear appears only once something has been drawn on the canvas.
			Assert.Contains("[ClearBtn] button \"Clear\"", run.Run("draw SignatureCanvas"));
			var entry = SaveAndExit(run);
			var signature = Assert.Single(Directory.GetFiles(entry.DataDirectory, "sign*.png"));
			// The file name is "sign" followed by twelve digits and ".png".
			Assert.Matches(@"sign\d{12}\.png$", signature);
			Assert.True(HasInk(signature));
			// The answer stores only the file name, not a path.
			Assert.Contains("<sign>" + Path.GetFileName(signature) + "</sign>", Instance(entry));
		}

		[Fact]
		public void ScanABarcode_FullScreenAndInline()
		{
			using var run = Open("Asset capture");
			var screen = run.Run("tap Scan barcode");
			Assert.Contains("activity BarcodeCaptureActivity", screen);
			// The scan command answers the full-screen scanner, which closes back to the form with
			// the code shown.
			screen = run.Run("scan AB12");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[Result] label \"AB12\"", screen);
			// Once a code is held, the scan button offers to replace it.
			Assert.Contains("[ScanBtn] button \"Replace barcode\"", screen);
			Assert.Contains("<scan>AB12</scan>", Instance(SaveAndExit(run)));

			// A new Site inspection entry is opened, and on its Inspection page a scan fills the
			// result without the full-screen scanner activity.
			screen = run.Run("tap Site inspection", "tap Inspection", "scan TAG-0042");
			Assert.Contains("[Result] label \"TAG-0042\"", screen);
		}

		[Fact]
		public void QrCode_IsGeneratedFromTheScannedCode_AndStoredAsTheAnswer()
		{
			using var run = Open("Asset capture");
			// Only the barcode is scanned, and the QR answer is filled in from the scanned code.
			run.Run("tap Scan barcode", "scan SN-4471");
			var entry = SaveAndExit(run);
			var name = Instance(entry).Split("<qr>")[1].Split("</qr>")[0];
			Assert.EndsWith(".jpeg", name);

			using var bitmap = SKBitmap.Decode(Path.Combine(entry.DataDirectory, name));
			// The red channel of each pixel is taken as its grey value, one byte per pixel, which
			// is what the Gray8 source expects.
			var grey = bitmap.Pixels.Select(p => p.Red).ToArray();
			var source = new ZXing.RGBLuminanceSource(grey, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
			// HybridBinarizer turns the grey values into black and white, and QRCodeReader decodes
			// the symbol from that.
			var code = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)));
			Assert.Equal("SN-4471", code.Text);
		}

		[Fact]
		public void Ocr_TheCroppedPlate_IsReadByTheServer_IntoAnEditableAnswer()
		{
			using var run = Open("Asset capture");
			var plate = Picture(run, "plate.png", "PUMP 4471");
			// Reset returns the crop to the whole image, so Confirm sends the full plate to the
			// server.
			var screen = run.Run("tap Choose photo", "gallery " + plate, "tap Reset", "tap Confirm");
			Assert.Contains("activity FormActivity", screen);
			Assert.Contains("[Text] field \"PUMP 4471\" hint \"Recognised text\"", screen);
			// Exactly one file under server/ocr means exactly one recognition request was made.
			Assert.Single(Directory.GetFiles(Path.Combine(run.Root, "server", "ocr")));

			// The field is found by its hint. The saved answer is the text the user edited, not
			// the text the server returned.
			run.Run("type Recognised text PUMP 4471 B");
			Assert.Contains("<ocr>PUMP 4471 B</ocr>", Instance(SaveAndExit(run)));
		}

		[Fact]
		public void NfcTag_IsReadIntoTheField_AndTheScannedCodeWrittenToAnother()
		{
			using var run = Open("Asset capture");
			var screen = run.Run("tap Read tag");
			Assert.Contains("\"Hold the tag against the back of the device...\"", screen);
			// The nfc command presents a tag carrying the given text, which becomes the read
			// field's result.
			screen = run.Run("nfc PUMP-7");
			Assert.Contains("[Result] label \"PUMP-7\"", screen);

			// The scanned code is the value the Write tag field will write.
			Assert.Contains("[Result] label \"AB12\"", run.Run("tap Scan barcode", "scan AB12"));
			screen = run.Run("tap Write tag");
			Assert.Contains("\"Hold the tag against the back of the device...\"", screen);
			// RaiseNfcTag presents a tag with a fixed id and one existing text record, and returns
			// it so the records can be read afterwards.
			var tag = HeadlessAndroid.RaiseNfcTag(new byte[] { 4, 1, 2, 3, 4, 5, 6 }, Android.Nfc.NdefRecord.CreateTextRecord("en", "blank"));
			// The "screen" command only refreshes the view so the write toast can be seen.
			Assert.Contains("toast \"The tag was written.\"", run.Run("screen"));
			// The tag ends up with exactly one record, so the write replaced the existing one and
			// did not add to it.
			var record = Assert.Single(HeadlessAndroid.NfcRecords(tag));
			// An NDEF text record's payload starts with a status byte and the language code before
			// the text, so only the end is compared.
			Assert.EndsWith("AB12", Encoding.UTF8.GetString(record.GetPayload()));

			Assert.Contains("<tag>PUMP-7</tag>", Instance(SaveAndExit(run)));
		}

		[Fact]
		public void AudioAndVideo_AreRecordedOrChosen_AndPlayedBack()
		{
			using var run = Open("Site inspection");
			var voice = Path.Combine(run.Root, "note.m4a");
			var clip = Path.Combine(run.Root, "clip.mp4");
			// Distinct file contents let the test check that the saved media are copies of these
			// files.
			File.WriteAllText(voice, "voice");
			File.WriteAllText(clip, "clip");
			var screen = run.Run("tap Record audio");
			Assert.Contains("waiting for an answer: Intent { act=android.provider.MediaStore.RECORD_SOUND }", screen);
			// The camera command answers whatever intent is pending, here the sound recorder.
			screen = run.Run("camera " + voice);
			Assert.Contains("[PlayBtn] button \"Play audio\"", screen);

			screen = run.Run("tap Choose video", "file " + clip, "tap Play video");
			// Once a video has been chosen, recording a new one is disabled.
			Assert.Contains("[CaptureBtn] button \"Record video\" (disabled)", screen);
			Assert.Contains("opened Intent { act=android.intent.action.VIEW", screen);
			// Play video opens the file in an external viewer through a VIEW intent with a video
			// MIME type.
			Assert.Contains("typ=video/*", screen);
			Assert.Contains("activity FormActivity", run.Run("back"));

			var entry = SaveAndExit(run);
			var xml = Instance(entry);
			var audio = xml.Split("<voice>")[1].Split("</voice>")[0];
			var video = xml.Split("<clip>")[1].Split("</clip>")[0];
			// The saved audio in the entry's folder has the content of the picked file.
			Assert.Equal("voice", File.ReadAllText(Path.Combine(entry.DataDirectory, audio)));
			Assert.Equal("clip", File.ReadAllText(Path.Combine(entry.DataDirectory, video)));
		}

		[Fact]
		public void FileAttachment_RefusesOtherTypes_KeepsAnAllowedOne_AndOpensIt()
		{
			using var run = Open("Site inspection");
			var tool = Path.Combine(run.Root, "tool.exe");
			var report = Path.Combine(run.Root, "report.txt");
			File.WriteAllText(tool, "binary");
			File.WriteAllText(report, "all checked");
			var screen = run.Run("tap Choose file", "file " + tool);
			// A disallowed extension is refused with a toast, and no View button appears because
			// nothing was kept.
			Assert.Contains("toast \"The .exe file type is not allowed.\"", screen);
			Assert.DoesNotContain("[ViewBtn]", screen);

			screen = run.Run("tap Choose file", "file " + report);
			Assert.Contains("[ViewBtn] button \"View file\"", screen);
			screen = run.Run("tap View file");
			Assert.Contains("opened Intent { act=android.intent.action.VIEW", screen);
			// The .txt extension gives the VIEW intent a text/plain MIME type.
			Assert.Contains("typ=text/plain", screen);
			Assert.Contains("activity FormActivity", run.Run("back"));

			var entry = SaveAndExit(run);
			var name = Instance(entry).Split("<doc>")[1].Split("</doc>")[0];
			Assert.EndsWith(".txt", name);
			Assert.Equal("all checked", File.ReadAllText(Path.Combine(entry.DataDirectory, name)));
		}

		[Fact]
		public void Rule_WithLocationOff_AGeotaggedPhotoIsNotStarted()
		{
			using var run = Open("Site inspection");
			// GpsEnabled is static and is turned back on in finally, so a failed assertion does
			// not leave location off for other tests.
			HeadlessAndroid.GpsEnabled = false;
			try
			{
				var screen = run.Run("tap Take photo");
				Assert.Contains("Please turn on location services.", screen);
				// With location off the geotagged photo field shows a message and launches no
				// camera intent.
				Assert.DoesNotContain("waiting for an answer", screen);
			}
			finally
			{
				HeadlessAndroid.GpsEnabled = true;
			}
		}

		[Fact]
		public void Rule_WithoutNfc_ReadingReportsTheTagUnreadable()
		{
			using var run = Open("Asset capture");
			HeadlessAndroid.NfcAvailable = false;
			try
			{
				var screen = run.Run("tap Read tag");
				Assert.Contains("The tag could not be read.", screen);
				// Without NFC the read reports failure and no result label is shown.
				Assert.DoesNotContain("[Result]", screen);
			}
			finally
			{
				HeadlessAndroid.NfcAvailable = true;
			}
		}

		[Fact]
		public void Rule_AFileOverTheLimitIsRefused()
		{
			using var run = Open("Site inspection");
			var big = Path.Combine(run.Root, "big.txt");
			// 26 × 1024 × 1024 zero bytes is 26 MiB, above the 25 MB limit the message names.
			File.WriteAllBytes(big, new byte[26 * 1024 * 1024]);
			var screen = run.Run("tap Choose file", "file " + big);
			Assert.Contains("The file is larger than the maximum of 25 MB.", screen);
			Assert.DoesNotContain("[ViewBtn]", screen);
		}
	}
}
