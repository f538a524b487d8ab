/*
 * Captures a sketch for a binary form widget. Initialise takes the widget view model from
 * parameters[0] and the sketch path from parameters[1]. The view sets AcquireImageFromView so the
 * drawing can be fetched as an image path, and HandleResult passes that path to the widget and
 * saves the parent's answers. If the delegate is still set when Dispose runs, the image is fetched
 * and handled there, so an unsubmitted drawing is not lost.
 */
using System;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels.FormWidgets;

namespace Synotec.Mobile.ViewModels
{
    public class SketchCaptureVM : ViewModelBase<Object>
    {
        public BinaryWidgetVM BinaryVM { get; set; }
        public string SketchPath { get; set; }
        public int ImgResizeTo { get => BinaryVM.ParentVM.ImgResizeTo; }

        public Func<string> AcquireImageFromView { get; set; }

        public SketchCaptureVM() { Title = AppStrings.Current.CaptureDrawing; }

        public override void Initialise(Object[] parameters)
        {
            BinaryVM = parameters[0] as BinaryWidgetVM;
            SketchPath = parameters[1] as string;
        }

        public void HandleResult(string imgPath)
        {
            if (!String.IsNullOrEmpty(imgPath))
            {
                BinaryVM.SetBinaryData(imgPath);
            }
            else
                BinaryVM.IsWaitingForData = false;
            BinaryVM.ParentVM.SaveAnswersForCurrentScreen(false);
            // Clearing the delegate stops Dispose from fetching and handling the image a second
            // time.
            AcquireImageFromView = null;
        }

        public override void Dispose()
        {
            if (AcquireImageFromView != null)
            {
                try
                {
                    var imgPath = AcquireImageFromView();
                    HandleResult(imgPath);
                }
                catch (Exception ex)
                {
                    // A failed fetch is logged and handled as no image, so the widget stops
                    // waiting for data.
                    AppConfig.Logger.Error(this, ex, null, false);
                    HandleResult(null);
                }
            }
            AcquireImageFromView = null;

            BinaryVM = null;
            base.Dispose();
        }
    }
}
