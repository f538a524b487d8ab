using Synotec.Common;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Lets the user crop a captured image before the widget that asked for it takes it: the crop
    /// is saved over the image, then handed back to the widget as already cropped.
    /// </summary>
    public class ImageCropPR : PagePresenterBase<object, ImageCropVPage>
    {
        public IBinaryWidgetPR BinaryPR { get; set; }
        public string ImagePath { get; set; }

        /// <summary>
        /// parameters[0] = the widget, parameters[1] = the image path.
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            BinaryPR = parameters[0] as IBinaryWidgetPR;
            ImagePath = parameters[1] as string;
            Title = BinaryPR?.GetTitle();
        }

        protected override bool CanShowForceSync => false;

        protected override void InitialisePage()
        {
            base.InitialisePage();
            Page.DrawView.Set(drawBgPath: ImagePath, cropSaveCompleted: CropSaveCompleted);
            Page.CancelBtn.Tapped = NavBackBtnTapped;
            Page.ResetBtn.Tapped = Page.DrawView.ResetCropArea;
            Page.ConfirmBtn.Tapped = () =>
            {
                SetBusy(true, T.Saving);
                Page.DrawView.SaveCropImage(ImagePath);
            };
        }

        public override void OnResume()
        {
            base.OnResume();
            Page.UpdateUI(false);
        }

        void CropSaveCompleted(VDrawView view, MethodResult result)
        {
            SetBusy(false, null);
            if (result == null || result.Failed)
            {
                ShowAlert(T.CouldNotCropImage);
                return;
            }
            BinaryPR.HasCropped = true;
            BinaryPR.SetBinaryData(ImagePath);
            SetExit();
        }

        /// <summary>
        /// Leaving without a crop releases the widget that waits for the image.
        /// </summary>
        protected override void NavBackBtnTapped()
        {
            if (BinaryPR != null)
                BinaryPR.IsWaitingForData = false;
            base.NavBackBtnTapped();
        }
    }
}
