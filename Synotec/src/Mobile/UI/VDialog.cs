namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Base of the page's overlays (dialogs, loading indicator, toast). They own no view in the
    /// page tree: showing and dismissing go through the native calls of the platform half, which
    /// attaches the overlay once a host activity is assigned.
    /// </summary>
    public abstract class VDialog : VVisualElement
    {
        public string Message { get; set; }

        public bool IsShowing { get; set; }

        /// <summary>
        /// Overlays have no NativeView, so only attachment and detaching gate their native calls.
        /// </summary>
        protected override bool IgnoreNativeCalls => !IsAttached || IsDetaching || (RootLayout?.IsDetaching ?? false);

        bool _showOnAttach;

        /// <summary>
        /// Before a host is assigned the show waits for it.
        /// </summary>
        public virtual void Show()
        {
            IsShowing = true;
            if (IgnoreNativeCalls)
                _showOnAttach = true;
            else
                QueueNativeCall(nameof(Show));
        }

        public virtual void Dismiss()
        {
            IsShowing = false;
            QueueNativeCall(nameof(Dismiss));
        }

        /// <summary>
        /// Called by the platform half whenever it gets a host: a Show requested before the first
        /// one is carried out now.
        /// </summary>
        protected void OnAssignHost()
        {
            IsAttached = true;
            if (!_showOnAttach)
                return;
            _showOnAttach = false;
            if (IsShowing)
                RootLayout?.Context?.QueueOnUiThread(() =>
                {
                    if (IsShowing && !IgnoreNativeCalls)
                        ShowNative();
                });
        }

        protected abstract bool ShowNative();

        protected abstract void DismissNative();

        /// <summary>
        /// Overlay state is read when shown, there is no native property to set.
        /// </summary>
        public override bool SetNativeProperty(string propertyName = "")
        {
            return true;
        }

        public override bool InvokeNative(object[] parameters, string methodName)
        {
            if (base.InvokeNative(parameters, methodName))
                return true;

            switch (methodName)
            {
                case nameof(Show):
                    if (IsShowing)
                        ShowNative();
                    return true;
                case nameof(Dismiss):
                    DismissNative();
                    return true;
            }

            return false;
        }
    }
}
