/*
 * Base class for form widget views: a vertical LinearLayout that holds an activity, a view model
 * and a BindingHelper, and keeps the view in step with view-model changes. Each PropertyChanged
 * notification, from whatever thread raises it, is posted to the UI thread and passed to
 * OnViewModelPropertyChanged. Subclasses override that method and call the base first. The base
 * shows alert messages and applies visibility itself, and forwards every other property name to
 * the BindingHelper. Dispose unsubscribes from the view model and drops the helper, activity and
 * view model.
 */
using System;
using Synotec.Mobile;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Mobile.Utils;
using Synotec.Droid.Utils;
using Model = Synotec.Mobile.Models.FormWidgetModels;
using Synotec.Mobile.ViewModels;
using Synotec.Droid.Views;
using System.ComponentModel;
using Android.Views.InputMethods;
using GC = System.GCCollectionMode;
using Android.Graphics;
using ZXing.Mobile;
using Android.Graphics.Drawables;
using Android.Runtime;
using Color = Android.Graphics.Color;
using Android.Locations;
using Android.Util;
using Android.OS;

namespace Synotec.Droid.Widgets
{
    public abstract class WidgetBase<T> : LinearLayout
        where T: class, IWidgetViewModel
    {
        protected BindingHelper BindingHelper { get; set; }
        protected Activity Activity { get; set; }

        public virtual T ViewModel { get; protected set; }

        protected WidgetBase(Activity context, T viewModel)
            : base(context)
        {
            Activity = context;
            BindingHelper = new Utils.BindingHelper(context);
            ViewModel = viewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            Orientation = Android.Widget.Orientation.Vertical;
            SetGravity(GravityFlags.Top);
            // A hidden widget starts as Gone, so it takes no space in the form.
            Visibility = ViewModel.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handling always runs on the UI thread; any exception is caught and logged so it does
            // not escape the posted callback.
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    OnViewModelPropertyChanged(sender, e);
                }
                catch(Exception ex)
                {
                    AppConfig.Logger.Error(this, ex, null);
                }
            });
        }

        protected virtual void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A non-empty alert is shown once as a toast and then cleared with SetAlert(null); an
            // AlertMessage change with an empty message falls through to the BindingHelper like
            // any other property.
            if(e.PropertyName == "AlertMessage" && !string.IsNullOrEmpty(ViewModel.AlertMessage))
            {
                DroidUtils.ShowToast(Activity, ViewModel.AlertMessage, true);
                ViewModel.SetAlert(null);
            }
            else if(e.PropertyName == "IsVisible")
            {
                // IsVisible is handled here and is not passed on to the BindingHelper.
                var visibility = ViewModel.IsVisible ? ViewStates.Visible : ViewStates.Gone;
                this.Visibility = visibility;
            }
            else
            {
                if (BindingHelper != null)
                {
                    BindingHelper.HandlePropertyChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// Form widget has gained focus
        /// </summary>
        public abstract void SetFocus(Context context, bool showKeyboard = true);

        /// <summary>
        /// Unsubscribing stops the view model from calling into a disposed view; default(T) is null
        /// because T is constrained to a class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (BindingHelper != null) { BindingHelper.Dispose(); }
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            BindingHelper = null;
            Activity = null; ViewModel = default(T);
        }
    }
}
