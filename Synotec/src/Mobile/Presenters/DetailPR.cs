/*
 * Loads the row through DetailVM and mirrors it on the page through one PropertyChanged handler.
 * DetailLines changes rebuild the page's line list; every other property goes to
 * ViewModelState.Show. Resume and reload work runs on the background worker, and the view model's
 * reload runs only after the base screen logic lets the reload through. Dispose unhooks the
 * handler before disposing the view model.
 */
using System.ComponentModel;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;

namespace Synotec.Mobile.Presenters
{
    /// <summary>
    /// Detail screen of one data-source row. The row lookup, line building and interactions are
    /// DetailVM's; this presenter shows its lines and busy, alert and error state on the page.
    /// </summary>
    public class DetailPR : ScreenPresenterBase<DetailScreen, DetailVPage>
    {
        readonly DetailVM _vm = new DetailVM();

        /// <summary>
        /// parameters[0] = screen key, parameters[1] = item value (may be null).
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            base.InitialiseModel(parameters);
            // Subscribed before Initialise, so changes the view model raises from then on reach
            // the handler, though the handler drops them while Page is still null.
            _vm.PropertyChanged += HandleVMPropertyChanged;
            _vm.Initialise(parameters);
            // Model and Title are read only after Initialise, because the view model fills them
            // there.
            Model = _vm.Model;
            Title = _vm.Title;
        }

        protected override ScreenDesignControlBase GetNavBarDesign()
        {
            // A missing model or layout gives a null design, and SetNavBar then falls back to the
            // screen logic's buttons.
            return Model?.Layout?.GetTitleBar();
        }

        public override void OnResume()
        {
            base.OnResume();
            BgWorker.Schedule(_vm.OnResume);
        }

        protected override bool ReloadInternal(bool callerIsBackground, bool force)
        {
            if (!base.ReloadInternal(callerIsBackground, force))
                return false;
            // The base check already applied the caller's force flag and the throttling, so once
            // it passes the view model is always forced to reload.
            return _vm.Reload(callerIsBackground, true);
        }

        void HandleVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Page == null)
                return;
            // Only a change of the whole DetailLines property rebuilds the list.
            if (e.PropertyName == nameof(DetailVM.DetailLines))
                ShowLines();
            else
                ViewModelState.Show(_vm, this, e.PropertyName);
        }

        /// <summary>
        /// The lines are rebuilt with the batcher paused, so a flush on the UI thread never reads them half built.
        /// </summary>
        void ShowLines()
        {
            Page.Batcher?.Pause();
            try
            {
                var lines = Page.Lines;
                lines.Clear();
                if (_vm.DetailLines != null)
                    foreach (var line in _vm.DetailLines)
                        lines.Add(ToVLine(line));
            }
            finally { Page.Batcher?.Resume(); }
            // The page is updated after Resume, so the refresh sees the complete list.
            Page.UpdateUI();
        }

        VDetailLine ToVLine(DetailLine line)
        {
            // The index is copied into a local, and both tap handlers use this copy.
            var index = line.Index;
            var v = new VDetailLine();
            if (line.BgColor.HasValue())
                v.BgColor = line.BgColor;

            v.TitleLeft.Text = line.Label_Text;
            if (line.Label_Style != null)
                v.TitleLeft.ApplyDesignStyle(line.Label_Style);
            if (line.DisplayIcon.HasValue())
                v.ThumbLeft.Set(icon: line.DisplayIcon, excluded: false);

            // An image takes the right side, so a row with both an image and a right label shows
            // only the image.
            if (line.Image_Visible)
            {
                v.Image.Set(url: line.Image_ImagePath, excluded: false);
            }
            else if (line.LabelRight_Text.HasValue())
            {
                v.TitleRight.Excluded = false;
                v.TitleRight.Text = line.LabelRight_Text;
                if (line.LabelRight_Style != null)
                    v.TitleRight.ApplyDesignStyle(line.LabelRight_Style);
            }

            if (line.Button != null)
            {
                // Any size other than Large maps to Medium.
                v.RightBtn.Set(text: line.Button.Label_Text, bgColor: line.Button.BgColor, icon: line.Button.Thumb_Icon,
                    size: line.Button.Size == ScreenDesignFieldSize.Large ? Size.Large : Size.Medium, excluded: false,
                    tapped: () => _vm.ItemSelected_Execute(index));
                if (line.Button.Label_Style != null)
                    v.RightBtn.ApplyDesignStyle(line.Button.Label_Style);
            }

            // A row without an interaction gets no Tapped handler.
            if (line.HasInteraction())
                v.Tapped = () => _vm.ItemSelected_Execute(index);
            return v;
        }

        public override void Dispose()
        {
            // The handler is unhooked first, so no change raised while the view model is disposed
            // reaches this presenter.
            _vm.PropertyChanged -= HandleVMPropertyChanged;
            _vm.Dispose();
            base.Dispose();
        }
    }
}
