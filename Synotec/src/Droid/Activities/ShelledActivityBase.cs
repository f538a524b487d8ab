using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Nfc;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Graphics;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.Abstraction;
using Synotec.Droid.UI;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using Android.Content.PM;

namespace Synotec.Droid.Activities
{
    /// <summary>
    /// Base for the app's page activities. On construction it binds to the navigation's current
    /// presenter; it also handles resume syncing, NFC foreground dispatch, permission requests and
    /// hiding the keyboard on outside taps.
    /// </summary>
    public abstract class ShelledActivityBase : Activity
    {
        #region Constants and Fields

        /// <summary>
        /// Set after a permission result so the next OnResume, raised as the permission dialog
        /// closes, is skipped once.
        /// </summary>
        protected bool _ignoreResume = false;
        private const int PERMISSIONS_REQUEST_ID = 1;
        /// <summary>
        /// Callback of the single pending permission request; null when none is pending.
        /// </summary>
        private Action<bool> _permCallback;
        /// <summary>
        /// Raw screen coordinates of the last Down event, compared on Up or Cancel to tell a tap
        /// from a scroll.
        /// </summary>
        private float _lastX, _lastY;
        /// <summary>
        /// Largest summed X and Y travel in pixels that still counts as a tap. Moving 6 px across
        /// and 5 px down gives 11, which is treated as a scroll.
        /// </summary>
        private const int SCROLL_TOLERANCE = 10;

        #endregion //Constants and Fields

        #region Properties

        public abstract FrameLayout RootView { get; }
        protected bool NoCardBackground { get; set; }
        public IPagePresenter IPresenter { get; protected set; }
        public Synotec.Mobile.ViewModels.IViewModel IViewModel { get; protected set; }
        public FrameLayout WindowRoot => FindViewById<FrameLayout>(Resource.Id.root);
        public LinearLayout FocusableDummyView { get; set; } //ScorllView blockes ability to hide keyboard when tapping outside EditText, so we use this to force loose focus from keyboard. 
        public NfcAdapter NfcAdapter { get; set; }

        #endregion //Properties

        #region Initialization

        public ShelledActivityBase()
        {
            Init();
        }

        public ShelledActivityBase(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Init();
        }

        /// <summary>
        /// Runs from both constructors, so an instance created from a Java handle also registers as
        /// the current view. Failures are only logged and can leave IPresenter null, so later code
        /// must allow for that.
        /// </summary>
        void Init()
        {
            try
            {
                IPresenter = AppConfig.Navigation.CurrentPresenter;
                // The presenter and its page share the same context wrapper around this activity.
                IPresenter.Context = IPresenter.VPage.Context = new ContextDroid(this);
                AppConfig.Navigation.CurrentView = this;
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("ShelledActivityBase", ex);

                if (AppConfig.Navigation == null)
                    AppConfig.Logger.Error("ShelledActivityBase", new Exception("Navigation is null"));
                else if (AppConfig.Navigation.CurrentPresenter == null)
                    AppConfig.Logger.Error("ShelledActivityBase", new Exception("CurrentPresenter is null"));
            }

        }

        #endregion //Initialization

        #region View Management

        /// <summary>
        /// True only when a running process named after this package has foreground importance. A
        /// null process list counts as background.
        /// </summary>
        protected bool IsAppOnForeground(Context context)
        {
            var processes = ((ActivityManager)context.GetSystemService(ActivityService)).RunningAppProcesses;
            if (processes == null)
                return false;

            var packageName = context.PackageName;
            foreach (var appProcess in processes)
            {
                if (appProcess.Importance == Android.App.Importance.Foreground && appProcess.ProcessName.Equals(packageName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the image background when the styles ask for one. Otherwise it builds a gradient
        /// from the page's BgGradient colours, with no corners and a zero-width transparent border.
        /// </summary>
        protected void SetBackground()
        {
            if (AppConfig.Styles.HasImageBackground)
                Window.SetBackgroundDrawableResource(Synotec.Droid.Resource.Drawable.login);
            else if (IPresenter?.VPage?.BgGradient != null)
            {
                var bg = LayoutUtils.GetCustomBackground(IPresenter.VPage.BgGradient.Select(c => (int)c.Color.ToColor()).ToArray(), CornerRadius.None, Android.Graphics.Color.Transparent, 0);
                Window.SetBackgroundDrawable(bg);
                // The window holds its own reference to the drawable, so only the managed wrapper
                // is released here.
                bg?.Dispose();
            }
        }

        /// <summary>
        /// Uses the content view's window token. It does nothing when there is no token and
        /// swallows any error.
        /// </summary>
        protected void HideKeyboard()
        {
            try
            {
                var token = FindViewById(Android.Resource.Id.Content)?.WindowToken;
                if (token != null)
                {
                    using var imm = (InputMethodManager)GetSystemService(InputMethodService);
                    imm.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                }
            }
            catch { }
        }

        public PressedAlphaButton GetNavButton(int btnResId)
        {
            return this.FindViewById<PressedAlphaButton>(btnResId);
        }

        protected virtual void AttachPage()
        {
            // Removes the background that SetBackground applied in OnCreate.
            Window.SetBackgroundDrawable(null);
        }

        public virtual void DetachPage()
        {
        }

        #endregion //View Management

        #region Activity Handlers

        /// <summary>
        /// The layout must exist before the background is set. If DeviceBase cannot be resolved
        /// from the container, the app is restarted.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WindowRoot);
            this.SetBackground();

            if (!AppConfig.IoC.CanResolve<DeviceBase>())
                this.RestartApp(true);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Skips exactly one resume after a permission result and clears the flag.
            if (_ignoreResume)
            {
                _ignoreResume = false;
                return;
            }

            // While navigation is redirecting on pop, this view does not claim CurrentView and
            // does not start a sync.
            if (AppConfig.Navigation.IsRedirectingOnPop)
                return;

            AppConfig.Navigation.CurrentView = this;

            // An update check runs only when coming back from the background: OnStop set
            // IsAppBackgrounded and the app is now in front. A provider must also exist.
            var inForeground = IsAppOnForeground(this);
            if (inForeground && Navigation.IsAppBackgrounded && AppConfig.Provider != null)
            {
                if (AppConfig.Provider.Config.WaitForAppSync)
                {
                    // Since syncing is usually done at startup we are likely coming back to the app because switching to something like the email app 
                    // and this is to ensure transfer is done before a potentially large form is loaded because multiple apps could be fighting for limited memory and processor.
                    IPresenter?.SetBusy(true, AppStrings.Current.CheckingForUpdates);
                    TransferWorker.CheckForUpdates(() => { IPresenter?.SetBusy(false); });
                }
                else
                    TransferWorker.CheckForUpdates();
            }

            // Cleared here so later resumes while in the foreground do not repeat the update
            // check.
            Navigation.IsAppBackgrounded = !inForeground;

            // The presenter's OnResume runs on its background worker, not inline.
            IPresenter?.BgWorker.Schedule(OnResumeInternal, false);

            // Foreground NFC dispatch is skipped when MasterId is 28439 and still enabled when
            // there is no provider.
            if(AppConfig.Provider?.MasterId.In(28439) != true)
            {
                if (NfcAdapter == null)
                    NfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                if (NfcAdapter == null)
                    return;

                // SingleTop makes a tag intent reach this instance through OnNewIntent instead of
                // creating a new one. Android 12 and later require an explicit mutability flag on
                // a PendingIntent.
                var nfcIntent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                var pendingNFCIntent = PendingIntent.GetActivity(this, 0, nfcIntent, PendingIntentFlags.Mutable);
                // Only ACTION_TAG_DISCOVERED is filtered, with no tech lists.
                NfcAdapter.EnableForegroundDispatch(this, pendingNFCIntent, new[] { new IntentFilter(NfcAdapter.ActionTagDiscovered) }, null);
            }
        }

        protected virtual void OnResumeInternal()
        {
            IPresenter?.OnResume();
        }

        protected override void OnPause()
        {
            HideKeyboard(); // works for keyboard but not for speakers, so this doesn't hurt

            System.GC.Collect();
            // Dispatch must be disabled before base.OnPause completes, because Android requires
            // this before the activity leaves the foreground.
            NfcAdapter?.DisableForegroundDispatch(this);
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Recorded here so the next OnResume can tell that the app returned from the
            // background.
            Navigation.IsAppBackgrounded = !IsAppOnForeground(this);
        }

        protected override void OnDestroy()
        {
            IPresenter?.VPage?.Detach();
            NfcAdapter = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Back is handed entirely to the presenter. base.OnBackPressed is never called, so the
        /// activity closes only if the presenter closes it.
        /// </summary>
        public override void OnBackPressed()
        {
            IPresenter?.OnBackPressed();
        }

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            //Fix bitmap banding on some older devices - http://stackoverflow.com/questions/5430449/background-images-gradients-are-banded-on-android
            Window.SetFormat(Format.Rgba8888);
        }

        /// <summary>
        /// Only one request can be pending. A second call while one is pending gets false at once,
        /// and the pending callback is left untouched. If RequestPermissions throws, the stored
        /// callback gets false and is cleared.
        /// </summary>
        public void PrepareAndRequestPermissionsAsync(List<string> neededPermissions, Action<bool> callback)
        {
            try
            {
                if (this._permCallback != null)
                {
                    callback(false);
                    return;
                }

                this._permCallback = callback;
                this.RequestPermissions(neededPermissions.ToArray(), PERMISSIONS_REQUEST_ID);
            }
            catch
            {
                this._permCallback?.Invoke(false);
                this._permCallback = null;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            bool success = false;
            try
            {
                // For another request code the finally block still gives any pending callback
                // false and clears it.
                if (requestCode != PERMISSIONS_REQUEST_ID || this._permCallback == null)
                    return;
                // Success needs HasValues on the array and every permission granted. Android
                // returns empty arrays when a request is interrupted.
                success = grantResults.HasValues() && grantResults.All(r => r == Permission.Granted);
            }
            finally
            {
                this._permCallback?.Invoke(success);
                this._permCallback = null;// one time use
                this._ignoreResume = true; // Dialogs showing the request appear to trigger a resume event which can possibly rapid fire
            }
        }

        /// <summary>
        /// Intercept touches outside of that EditBox, while in listing view, and clear EditBox focus to get keyboard to hide.
        /// </summary>
        /// <param name="me">Me.</param>
        public override bool DispatchTouchEvent(MotionEvent me)
        {
            //handling keyboard for normal page
            //Get current motion action command. 
            var action = me.Action;
            switch (action)
            {
                //Finger down on UI. So reset x, y
                case MotionEventActions.Down:
                    this._lastX = me.RawX;
                    this._lastY = me.RawY;
                    return base.DispatchTouchEvent(me);
                //Action up means finger up from UI, cancel means UI cancel event handling.
                case MotionEventActions.Cancel:
                case MotionEventActions.Up:
                    try
                    {
                        //If user it just scrolling UI and dose not want to input any thing.

                        if (Math.Abs(this._lastX - me.RawX) + Math.Abs(this._lastY - me.RawY) > SCROLL_TOLERANCE || !(CurrentFocus is EditText focusedEditText))
                            return base.DispatchTouchEvent(me);

                        //Check whether current focus UI is EditText.
                        var touchedRect = new Rect();

                        //Get current EditText UI absolute position on the whole screen.
                        focusedEditText.GetGlobalVisibleRect(touchedRect);

                        //If the touch event outside of current EditText UI.
                        if (!touchedRect.Contains((int)me.RawX, (int)me.RawY))
                        {
                            //Clear focus from current EditText UI
                            //Then return false to cause end user does not want to touch any other UI in this current activity.
                            //End user must touch back or menu to continue using this UI.                        
                            focusedEditText.ClearFocus();
                            // FocusableDummyView must be assigned. If it is null, the exception is
                            // logged and the touch is still dispatched.
                            FocusableDummyView.RequestFocus(); // Fix keyboard hidden and then tab behavior by assigning focus to something                        

                            // Dispatched after focus moves, so a tap on another EditText can take
                            // focus. The keyboard is hidden only when nothing else took focus.
                            var b = base.DispatchTouchEvent(me);

                            // This needs to fix showing multiple keyboards by checking if the current
                            // FormEntry is still associated to a View. FormEntries are no longer used for Image, GPS, and Sketch,
                            // so this would instead be evinde by actually being a Restore.
                            if (CurrentFocus == null || CurrentFocus.Equals(FocusableDummyView))
                            {
                                HideKeyboard();
                            }

                            return b;
                        }

                        return base.DispatchTouchEvent(me);
                    }
                    catch (Exception ex)
                    {
                        AppConfig.Logger.Error("DispatchTouchEvent", ex, null, false);
                        // Errors are logged and the touch is still dispatched, so input is never
                        // swallowed.
                        return base.DispatchTouchEvent(me);
                    }
                default:
                    return base.DispatchTouchEvent(me);
            }
        }

        protected override void AttachBaseContext(Context context)
        {
            // This prevents inconsistent font sizes across Android devices with varying dpi and default font sizes
            var config = new Configuration(context.Resources.Configuration);
            // FontScale 1.0 ignores the user's system font size for this activity.
            config.FontScale = 1.0f;
            // Applied before base.AttachBaseContext so it is in place before the activity's
            // resources are created; after that it can no longer be applied.
            ApplyOverrideConfiguration(config);
            base.AttachBaseContext(context);
        }

        #endregion //Activity Handlers
    }
}
