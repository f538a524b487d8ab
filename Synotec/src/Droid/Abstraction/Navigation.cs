/*
 * Maps the app's abstract views to Android activities and carries out navigation for them, both
 * inside the app and out to other apps. The constructor pairs each AppView with an activity type.
 * NavInternal starts the mapped activity, first asking for camera permission for barcode and image
 * capture. NavExternal gathers the permissions a target needs and then calls ExternalNav, which
 * builds the system intent. Both report success through the result callback once any permission
 * prompt finishes, while the Open* helpers fire one-off intents and return a failure message or
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using AndroidX.Core.Content;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.Activities;
using Synotec.Droid.Controls;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Java.IO;

namespace Synotec.Droid.Abstraction
{
    public class Navigation : NavigationBase
    {
        /// <summary>
        /// Each RegisterView call pairs an AppView with the activity class that NavInternal later
        /// receives as mapping.ViewType and starts.
        /// </summary>
        public Navigation()
        {
            RegisterView(AppView.Login, typeof(LoginActivity));
            RegisterView(AppView.IconBoard, typeof(IconBoardActivity));
            RegisterView(AppView.Tasks, typeof(TasksActivity));
            RegisterView(AppView.TaskDetail, typeof(TaskDetailsActivity));
            RegisterView(AppView.TaskFiles, typeof(TaskFilesActivity));
            RegisterView(AppView.Form, typeof(FormActivity));
            RegisterView(AppView.SavedEntries, typeof(SavedEntriesActivity));
            RegisterView(AppView.Listing, typeof(ListingActivity));
            RegisterView(AppView.Detail, typeof(DetailActivity));
            RegisterView(AppView.Mapping, typeof(MappingActivity));
            RegisterView(AppView.Filter, typeof(FilterActivity));
            RegisterView(AppView.Settings, typeof(SettingsActivity));
            RegisterView(AppView.History, typeof(HistoryActivity));
            RegisterView(AppView.MapCapture, typeof(MapCaptureActivity));
            RegisterView(AppView.MapDisplay, typeof(MapDisplayActivity));
            RegisterView(AppView.SketchCapture, typeof(SketchCaptureActivity));
            RegisterView(AppView.BarcodeCapture, typeof(BarcodeCaptureActivity));
            RegisterView(AppView.ImageDisplay, typeof(ImageDisplayActivity));
            RegisterView(AppView.FormEntryPrint, typeof(FormEntryPrintActivity));
            RegisterView(AppView.WebDisplay, typeof(WebDisplayActivity));
            RegisterView(AppView.ImageCropDisplay, typeof(ImageCropActivity));
            RegisterView(AppView.ImageCapture, typeof(ImageCaptureActivity));
        }

        /// <summary>
        /// Static, so it is one value shared by every Navigation instance; it starts as false.
        /// </summary>
        public static bool IsAppBackgrounded { get; set; } = false;
        /// <summary>
        /// Cast with as, so this is null whenever CurrentView is not an Activity; every launch
        /// below uses it as its context.
        /// </summary>
        public Activity CurrentActivity { get { return CurrentView as Activity; } }
        
        /// <summary>
        /// The stack is cleared by restarting the app from the current activity, with the cache
        /// kept.
        /// </summary>
        protected override void ClearStackNative()
        {
            DroidUtils.RestartApp(CurrentActivity, clearCache: false);
        }

        /// <summary>
        /// The base bookkeeping runs first, then the Android activity is finished so the screen
        /// actually closes, then RedirectOnPop runs; CurrentActivity is read only after the base
        /// call returns.
        /// </summary>
        protected override void GoBackInternal()
        {
            base.GoBackInternal();
            CurrentActivity.Finish();
            RedirectOnPop();
        }

        /// <summary>
        /// Barcode and image capture need camera permission, so their activity start is deferred
        /// into the permission callback; every other view starts at once and reports true
        /// synchronously.
        /// </summary>
        protected override void NavInternal(ViewMapping mapping, object[] parameters, Action<bool> result)
        {
            //Request any dangerous permissions this view may use
            if(mapping.AppView.In(AppView.BarcodeCapture)) 
            {
                var perms = new List<string>() { Android.Manifest.Permission.Camera };

                // The callback runs once the permission request is answered, so the activity start
                // and the result report both happen later than NavInternal returns.
                DroidUtils.EnsurePermissionsAsync(CurrentActivity, perms, (bool permResult) =>
                {
                    bool navResult = false;
                    try
                    {
                        // The activity is started only when permission was granted; navResult
                        // carries the permission outcome to the caller.
                        navResult = permResult;
                        if (permResult)
                        {
                            // Because navResult was set before this call, an exception thrown by
                            // StartActivity is logged but the caller still receives the permission
                            // outcome (true), not false.
                            CurrentActivity.StartActivity(mapping.ViewType);
                        }
                        else
                        {
                            // On refusal no activity is started; instead the top ScreenStack entry
                            // is popped and exited.
                            ScreenStack.Pop().Exit();
                        }
                    }
                    catch(Exception ex)
                    {
                        AppConfig.Logger.Error("Navigation.NavInternal: Failed on " + AppView.BarcodeCapture.ToString(), ex, null, false);
                    }
                    finally
                    {
                        // Running in finally means the caller hears back on every path, including
                        // after a logged exception.
                        result?.Invoke(navResult);
                    }
                });
            }
            else if(mapping.AppView.In(AppView.ImageCapture))
            {
                // Same flow as the barcode branch, differing only in the view named in the error
                // log.
                var perms = new List<string>() { Android.Manifest.Permission.Camera };

                DroidUtils.EnsurePermissionsAsync(CurrentActivity, perms, (bool permResult) =>
                {
                    bool navResult = false;
                    try
                    {
                        navResult = permResult;
                        if (permResult)
                        {
                            CurrentActivity.StartActivity(mapping.ViewType);
                        }
                        else
                        {
                            ScreenStack.Pop().Exit();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppConfig.Logger.Error("Navigation.NavInternal: Failed on " + AppView.ImageCapture.ToString(), ex, null, false);
                    }
                    finally
                    {
                        result?.Invoke(navResult);
                    }
                });
            }
            else
            {
                // Captured before the new activity starts, because CurrentActivity may point
                // elsewhere afterwards and the login screen has to be finished by reference.
                LoginActivity loginActivity = CurrentActivity as LoginActivity;

                CurrentActivity.StartActivity(mapping.ViewType);

                //Close the login activity (unless we're going to the web display)
                if (mapping.AppView != AppView.WebDisplay && loginActivity != null)
                {
                    loginActivity.Finish();
                }
                // No permission step here, so success is reported immediately.
                result?.Invoke(true);
            }
        }

        /// <summary>
        /// On API 33 and later the legacy WriteExternalStorage permission is not requested; the
        /// granular media read permissions are added per target instead, and below 33 only
        /// WriteExternalStorage is asked for, plus Camera for capture targets.
        /// </summary>
        protected override void NavExternal(AppView toView, object[] parameters, Action<bool> result)
        {
            //Get the permissions we need for the target view we're going to open
            List<string> perms;
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                perms = new List<string>();
            }
            else
            {
                perms = new List<string> { Android.Manifest.Permission.WriteExternalStorage };
            }

            switch (toView)
            {
                case AppView.ExtAudioSelect:
                    if ((int)Build.VERSION.SdkInt >= 33)
                    {
                        perms.Add(Android.Manifest.Permission.ReadMediaAudio);
                    }
                    break;
                case AppView.ExtImageSelect:
                case AppView.ExtImageMultiSelect:
                    if ((int)Build.VERSION.SdkInt >= 33)
                    {
                        perms.Add(Android.Manifest.Permission.ReadMediaImages);
                    }
                    break;
                case AppView.ExtVideoSelect:
                    if ((int)Build.VERSION.SdkInt >= 33)
                    {
                        perms.Add(Android.Manifest.Permission.ReadMediaVideo);
                    }
                    break;
                case AppView.ExtFileSelect:
                case AppView.ExtFileView:
                    if ((int)Build.VERSION.SdkInt >= 33)
                    {
                        // For file select or view on 33+, the list is replaced outright with all
                        // three media read permissions, since any file type may be involved.
                        perms = new List<string>() 
                        { 
                            Android.Manifest.Permission.ReadMediaAudio,
                            Android.Manifest.Permission.ReadMediaImages,
                            Android.Manifest.Permission.ReadMediaVideo
                        };
                    }
                    break;
            }

            // Worked example: ExtImageCapture on API 30 requests WriteExternalStorage and Camera;
            // on API 34 it requests only Camera.
            if (toView.In(AppView.ExtImageCapture, AppView.ExtVideoCapture))
            {
                perms.Add(Android.Manifest.Permission.Camera);
            }

            // A refusal gives false without calling ExternalNav; an exception in ExternalNav is
            // logged and also gives false; the callback runs in every case.
            DroidUtils.EnsurePermissionsAsync(CurrentActivity, perms, (bool permResult) =>
            {
                bool navResult = false;
                try
                {
                    navResult = permResult ? ExternalNav(toView, parameters) : false;
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("Navigation.NavInternal: Failed on " + toView.ToString(), ex, null, false);
                }
                finally
                {
                    result?.Invoke(navResult);
                }
            });
        }

        /// <summary>
        /// Picker and capture targets build an intent for StartActivityForResult, map navigation
        /// starts directly, and play or view targets fall through to the file-sharing path, which
        /// expects parameters[0] to be the file path and an optional parameters[1] naming the
        /// public copy.
        /// </summary>
        private bool ExternalNav(AppView toView, object[] parameters)
        {
            Intent intent = null;

            switch (toView)
            {
                case AppView.ExtAudioSelect:
                    intent = new Intent(Intent.ActionGetContent);
                    intent.SetType("audio/*");
                    break;
                case AppView.ExtAudioCapture:
                    intent = new Intent(MediaStore.Audio.Media.RecordSoundAction);
                    break;
                case AppView.ExtVideoCapture:
                    intent = new Intent(MediaStore.ActionVideoCapture);
                    break;
                case AppView.ExtVideoSelect:
                    intent = new Intent(Intent.ActionGetContent);
                    intent.SetType("video/*");
                    break;
                case AppView.ExtImageCapture:
                    intent = new Intent(MediaStore.ActionImageCapture);
                    DroidUtils.GetLastMediaId(CurrentActivity);
                    // The camera app is told to write the photo to the location returned by
                    // InsertMediaCapturePath, created with a .jpg extension.
                    intent.PutExtra(MediaStore.ExtraOutput, DroidUtils.InsertMediaCapturePath((CurrentView as Android.Content.Context), ".jpg"));
                    break;
                case AppView.ExtImageSelect:
                    intent = new Intent(Intent.ActionGetContent);
                    intent.SetType("image/*");
                    break;
                case AppView.ExtImageMultiSelect:
                    intent = new Intent(Intent.ActionGetContent);
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);
                    intent.SetType("image/*");
                    break;
                case AppView.ExtFileSelect:
                    intent = new Intent(Intent.ActionGetContent);
                    intent.SetType("*/*");
                    break;
                case AppView.ExtNavigateMap:
                    // Here parameters[0] must be a GeoPoint; both coordinates are formatted with
                    // SharedUtils.FormatCulture rather than the device culture and joined with a
                    // comma as the destination.
                    var mapPoint = parameters[0] as GeoPoint;
                    var geoUri = "http://maps.google.com/maps?daddr=" + mapPoint.Latitude.ToString(SharedUtils.FormatCulture) + ","
                            + mapPoint.Longitude.ToString(SharedUtils.FormatCulture);

                    Intent mapIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(geoUri));
                    // SetClassName pins the intent to the Maps app's activity; this case returns
                    // true right away and never uses the result mechanism.
                    mapIntent.SetClassName("com.google.android.apps.maps", "com.google.android.maps.MapsActivity");
                    CurrentActivity.StartActivity(mapIntent);
                    return true;
                case AppView.ExtWirelessSettings:
                    intent = new Intent(Android.Provider.Settings.ActionWirelessSettings);
                    break;

            }

            if (intent != null)
            {
                //We launch a native activity for result and handle it via the CallingActivity_Result in the main Android project
                CurrentActivity.StartActivityForResult(intent, (int)toView);
                // The request code is the AppView value, so the result handler can tell which
                // target replied; the flag marks that a reply is pending.
                IsWaitingOnExternalResult = true;
                return true;
            }

            // Reached only when no intent was built above: audio play, video play, file view, or
            // any target with no case, which is logged and rejected below.
            var file = parameters[0] as string;
            var publicFile = parameters.Count() > 1 ? parameters[1] as string : null;
            var mime = "*/*";

            if (toView == AppView.ExtAudioPlay)
            {
                mime = "audio/*";
            }
            else if (toView == AppView.ExtVideoPlay)
            {
                mime = "video/*";
            }
            else if (toView == AppView.ExtFileView)
            {
                // The extension is taken without its dot and lowercased, for example "Report.PDF"
                // gives "pdf"; an extension missing from MimeTypes ends with false before the file
                // is exposed anywhere.
                var extension = Path.GetExtension(file).Substring(1).ToLowerSafe();

                if (!SharedUtils.MimeTypes.ContainsKey(extension))
                {
                    return false;
                }
                else
                {
                    mime = SharedUtils.MimeTypes[extension];
                }
            }
            else
            {
                AppConfig.Logger.Error("No navigation implemented for " + toView.ToString(), null, false, "ExternalNav");
                return false; 
            }

            Android.Net.Uri fileUri = null;
            string pathUri = "";

            //Android has phased out the use of the working directory so we'll try and copy app files to the native media directory instead
            if ((int)Build.VERSION.SdkInt >= 30)
            {
                // On API 30+ the file is copied into MediaStore and that content uri is used, so
                // pathUri stays empty on this branch.
                fileUri = (Android.Net.Uri)(AppConfig.FileSystem as FileSystem).CopyFileToMediaStore(file, mime, publicFile);
            }
            else
            {
                (AppConfig.FileSystem as FileSystem).FileSetWorldReadable(file, publicFile);

                //Get a path we can use the make the native intent
                pathUri = (AppConfig.FileSystem as FileSystem).GetPublicPath(publicFile.HasValue() ? publicFile : file);
            }

            //From Android 24 on a file:// intent can't be used, so a content uri is needed
            Java.IO.File fileNative = new Java.IO.File(pathUri);
            
            //You can't do a FileProvider.getUriForFile safely unless we already know a fileuri via MediaStore
            Android.Net.Uri uri = null;

            // The uri is chosen here: on 24+ the MediaStore uri is preferred, otherwise a
            // FileProvider uri; below 24 a plain file uri is used.
            try
            {
                intent = new Intent(Intent.ActionView);

                if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                {
                    if(fileUri != null)
                    {
                        uri = fileUri;
                    }
                    else
                    {
                        // The authority is the package name plus ".provider", so for package P it
                        // is "P.provider"; the flags let the viewer read the uri and open in a new
                        // task that stays out of history.
                        uri = FileProvider.GetUriForFile(CurrentActivity, CurrentActivity.PackageName + ".provider", fileNative);
                    }
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission |
                        ActivityFlags.NewDocument | ActivityFlags.NewTask |
                        ActivityFlags.NoHistory);
                }
                else
                {
                    uri = Android.Net.Uri.FromFile(fileNative);
                }

                intent.SetDataAndType(uri, mime);
                CurrentActivity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                //If there's an error, we take the file back out of public access
                if ((int)Android.OS.Build.VERSION.SdkInt >= 30)
                {
                    (AppConfig.FileSystem as FileSystem).RemoveMediaStoreFile(file);
                }
                else
                {
                    (AppConfig.FileSystem as FileSystem).FileSetPrivate(file);
                }
				
                // After public access is withdrawn, ex.Data carries the native path and, when one
                // was already built, the uri into the logged error.
                ex.Data["file"] = fileNative.AbsolutePath;

                if (uri != null)
                {
                    ex.Data["Uri"] = uri.ToString();
                }

                AppConfig.Logger.Error(ex, null, false, "ExternalNav");

                return false;
            }
            
            // True means the viewer activity was started, not that the file was actually opened.
            return true;
        }

        /// <summary>
        /// Each Open* method returns null on success and a localized message if any step throws, so
        /// the outcome is read from the return value rather than from an exception.
        /// </summary>
        public override string OpenNewEmail(string toAddress)
        {
            try
            {
                var intent = new Intent(Intent.ActionView);
                // The address is appended unescaped to the mailto: scheme.
                intent.SetData(Android.Net.Uri.Parse("mailto:" + toAddress));
                CurrentActivity.StartActivity(intent);
                return null;
            }
            catch
            {
                return AppStrings.Current.FailedToOpenEmail;
            }
        }

        /// <summary>
        /// The same null-or-message contract applies, using an sms: uri.
        /// </summary>
        public override string OpenNewSMS(string toNumber)
        {
            try
            {
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse("sms:" + toNumber));
                CurrentActivity.StartActivity(intent);
               
                return null;
            }
            catch
            {
                return AppStrings.Current.FailedToOpenEmail;
            }
        }

        public override string OpenWeb(string webAddress)
        {
            try
            {
                var intent = new Intent(Intent.ActionView);

                // GetUrlAndCredentials splits the address; an FTP link with both a username and a
                // password sends them as extras and opens the cleaned url, while any other address
                // opens the raw url unchanged.
                var info = SharedUtils.GetUrlAndCredentials(webAddress);

                if (info.IsFtp && !string.IsNullOrEmpty(info.Username) && !string.IsNullOrEmpty(info.Password))
                {
                    intent.PutExtra("ftp_username", info.Username);
                    intent.PutExtra("ftp_password", info.Password);
                    intent.SetData(Android.Net.Uri.Parse(info.CleanUrl));
                }
                else
                {
                    intent.SetData(Android.Net.Uri.Parse(info.RawUrl));
                }

                CurrentActivity.StartActivity(intent);
                 
                return null;
            }
            catch
            {
                return AppStrings.Current.FailedToOpenWeb;
            }
        }

        public override string OpenDialer(string phoneNumber)
        {
            try
            {
                // ActionDial only fills the dialer with the tel: number; it does not place the
                // call.
                Intent intent = new Intent(Intent.ActionDial);
                intent.SetData(Android.Net.Uri.Parse("tel:" + phoneNumber));
                CurrentActivity.StartActivity(intent);

                return null;
            }
            catch
            {
                return AppStrings.Current.FailedToOpenDialer;
            }
        }

        public override void LaunchAppForReturn(string url)
        {
            //https://docs.microsoft.com/en-us/azure/active-directory/develop/v1-protocols-oauth-code#redirect-uri-with-brokered-authentication

            //This launches the app links activity, which takes care of
            //getting back to the web display activity for the return url
            Intent intent = new Intent(CurrentActivity.ApplicationContext, typeof(AppLinksActivity));

            // The url is stored under the key AppUrlForReturn, so the receiving activity has to
            // read that same key.
            Bundle bundle = new Bundle();
            bundle.PutString("AppUrlForReturn", url);

            //This adds all the data from bundle in to intent:
            //https://developer.android.com/reference/android/content/Intent#putExtras(android.content.Intent)
            intent.PutExtras(bundle);
            // The launch goes through CurrentActivity, although the intent was built on the
            // application context.
            CurrentActivity.StartActivity(intent);
        }
    }
}
