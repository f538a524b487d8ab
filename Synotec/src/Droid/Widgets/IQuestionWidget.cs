using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;
using Java.Lang;
using NRosa.Formmanager.Controller;
using System;

namespace Synotec.Droid.Widgets
{
    /// <summary>
    /// A form question view that can take focus and exposes its view model. It is disposed along
    /// with its native resources.
    /// </summary>
    public interface IQuestionWidget:IDisposable
    {
        int Id { get; set; }

        void SetFocus(Context context, bool showKeyboard = true);
        QuestionWidgetVM GetVM();
    }

    public interface IScrollIntoViewListener
    {
        /// <summary>
        /// Called when the control was obviously scrolled into view. It triggers before OnResume to
        /// allow the control to decide whether to refresh then, or wait for IsOnScreen to be set to
        /// true (when it will be OnResume)
        /// </summary>
        void OnScrollIntoView();
        /// <summary>
        /// Called when the control leaves the visible area, the counterpart to OnScrollIntoView.
        /// </summary>
        void OnScrollOutOfView();
        bool IsOnScreen { get; set; }
    }
}
