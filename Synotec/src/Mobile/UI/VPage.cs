/*
 * Base for a full-screen page in the virtual UI: a root column layout that owns a nav bar, the
 * dialog, input dialog, loading indicator and toast overlays, a background gradient and a
 * background input worker. AssignHost must be called with the hosting activity so the overlays can
 * reach it. SetBatcher points the shared NativeUIBatcher at this page, so that descendants queue
 * their native changes through it. SetContent swaps the view inside ContentHost, which subclasses
 * provide, and OnDetach marks the page as detaching before it tears down the overlays and the
 * content.
 */
using System;
using System.Collections.Generic;
using Synotec.Droid.Activities;
using Synotec.Droid.Utils;
using Synotec.Mobile.Drawing;
using Synotec.Mobile.Utils;
using Java.Lang;
using Java.Lang.Ref;

namespace Synotec.Mobile.UI
{
    public abstract class VPage : VRootLayout
    {
        public VPage()
        {
            Dialog = new VDialogBox() { Parent = this };
            InputDialog = new VInputDialogBox() { Parent = this };
            LoadingIndicator = new VLoadingIndicator() { Parent = this };
            // Toast corners depend on the theme: 5 for Flat and 15 otherwise.
            Toast = new VToast() { Parent = this, CornerRadius = VirtualUI.S.UI_Theme== Abstraction.AppTheme.Flat? CornerRadius.All(5) : CornerRadius.All(15) };

            // The gradient runs from the app's first background colour at offset 0 to the second
            // at offset 1, and both colours are read once at construction.
            BgGradient = new List<GradientPoint>
            {
                new GradientPoint
                {
                    Color = AppConfig.CurrentBackgroundColor1,
                    Offset = 0,
                },
                new GradientPoint
                {
                    Color = AppConfig.CurrentBackgroundColor2,
                    Offset = 1,
                }
            };
            Flex = new FlexSettings { Direction = FlexDirection.Column };
            Add(new VNavBar());
            // The input worker starts here, so it runs from construction until Dispose.
            InitialiseInputWorker();
        }

        private ShelledActivityBase _activity;
        public void AssignHost(ShelledActivityBase activity)
        {
            _activity = activity;
            Dialog.AssignHost(_activity);
            InputDialog.AssignHost(_activity);
            LoadingIndicator.AssignHost(_activity);
            Toast.AssignHost(_activity);
        }

        /// <summary>
        /// Method names that the base class handles take priority; Detach asks the hosting
        /// activity, if one is assigned, to detach the page.
        /// </summary>
        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            switch (methodName)
            {
                case "Detach":
                    _activity?.DetachPage();
                    return true;
            }

            return false;
        }


        public VDialogBox Dialog { get; private set; }
        public VInputDialogBox InputDialog { get; private set; }
        public VLoadingIndicator LoadingIndicator { get; private set; }
        public VToast Toast { get; private set; }
        /// <summary>
        /// Looked up by name on each read rather than stored in a field.
        /// </summary>
        public VNavBar NavBar => Find<VNavBar>("NavBar");

        /// <summary>
        /// Null until SetBatcher is called, so before that point VVisualElement.BatchNativeCalls is
        /// false and native changes are applied directly.
        /// </summary>
        public override NativeUIBatcher Batcher => _batcher;

        NativeUIBatcher? _batcher;
        public void SetBatcher()
        {
            NativeUIBatcher.Instance.SetPage(this);
            _batcher = NativeUIBatcher.Instance;

        }

        private void InitialiseInputWorker()
        {
            // Exceptions from queued input actions are reported as an alert on the current
            // presenter, when navigation and a presenter exist.
            InputWorker = new BackgroundWorker("InputWorker(" + GetType().Name + ")")
            {
                OnException = (e) =>
                {
                    AppConfig.Navigation?.CurrentPresenter?.ShowAlert(e.Message);
                }
            };

            // The recording callback is attached only if a recorder exists when the page is built.
            if (AppConfig.Recorder != null)
            {
                InputWorker.OnFinishProcessing = () =>
                {
                    AppConfig.Recorder?.RecordWaitForPresenterEvent(new WaitForPREventInfo(WaitForPREventInfo.WaitType.Input, GetType()));
                };
            }

            InputWorker.Start();
        }

        public List<GradientPoint> BgGradient { get; set; }

        public virtual VRootLayout ContentHost => null;

        public Action AttachTabs { get; set; }

        public virtual void SetContent(VLayout newView, TransitionAnimation animation)
        {
            ContentHost.Context = Context;

            // The content is replaced only when the host is empty or its first child is a
            // different view, so passing the current view again just refreshes the path and the
            // UI.
            if (ContentHost.Count == 0 || newView != ContentHost.Children[0])
            {
                ContentHost.Clear();
                ContentHost.Add(newView);
            }
            
            UpdatePath(this);
            UpdateUI();

        }

        /// <summary>
        /// UI paths are built only while recording. The overlays have this page as Parent but are
        /// never added as children, so their paths are tied to the matching VPage properties
        /// instead.
        /// </summary>
        public override void UpdatePath(VElement parent)
        {
            
            if (AppConfig.Recorder == null) return;
            base.UpdatePath(parent);
            Dialog.UIPath = UIPath.Create(Dialog, this, typeof(VPage).GetProperty("Dialog"));
            InputDialog.UIPath = UIPath.Create(InputDialog, this, typeof(VPage).GetProperty("InputDialog"));
            LoadingIndicator.UIPath = UIPath.Create(LoadingIndicator, this, typeof(VPage).GetProperty("LoadingIndicator"));
            Toast.UIPath = UIPath.Create(Toast, this, typeof(VPage).GetProperty("Toast"));
        }

        public override void OnDetach()
        {
            // Set before anything else, so that descendants see IsDetaching through RootLayout and
            // skip native calls while the page tears down.
            IsDetaching = true;
            AttachTabs = null;
            Dialog?.Detach();
            InputDialog?.Detach();
            LoadingIndicator?.Detach();
            Toast?.Detach();

            // NOTE: Calling Detach on the ContentHost will trigger it
            // and the Presenter to detach, so they should be last
            ContentHost?.Detach();
            base.OnDetach();

        }

        /// <summary>
        /// Stops and releases the input worker and drops the batcher before base disposal.
        /// </summary>
        public override void Dispose()
        {
            InputWorker?.Dispose();
            InputWorker = null;
            _batcher = null;
            base.Dispose();
        }
    }
}
