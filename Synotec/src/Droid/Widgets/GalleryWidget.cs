/*
 * Builds an Android gallery question: a vertical stack of horizontal rows, each showing up to
 * ImagesPerRow tiles made from the view model's Rows, with an image decoded from a file and
 * captions taken from chosen columns. When the view model turns on paging and search, a search box
 * goes above the rows and a bar of first/previous/next/last buttons with a page label goes below;
 * the buttons forward clicks to the view model's paging commands. The whole grid is rebuilt from
 * scratch whenever the view model reports a "Rows" change. Tapping a tile passes its row index to
 * RowEdit_Execute.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Services.ExtensionMethods;
using System.ComponentModel;
using Synotec.Common.ServiceModel.Screens;
using System.Linq;

using Synotec.Common.ServiceModel;
using Orientation = Android.Widget.Orientation;

namespace Synotec.Droid.Widgets
{
	public class GalleryWidget : QuestionWidget<GalleryWidgetVM>
	{
		#region constructor

		public GalleryWidget(Android.App.Activity context, GalleryWidgetVM viewmodel) : base(context, viewmodel)
		{
			// Caption size is the tablet or phone answer font size minus 4; for example, a medium
			// size of 18 gives captions of 14.
			_textSize = ((AppConfig.DeviceInfo.IsTablet ? AppConfig.Styles.FontSize_M : AppConfig.Styles.FontSize_S) - 4);
			_rowsLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            // One params object is shared by the rows layout and, when paging is on, the paging
            // layout, so both fill the width, wrap their height and are centred.
            using (LinearLayout.LayoutParams rowsLayoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
            {
                rowsLayoutParams.Gravity = GravityFlags.Center;
                _rowsLayout.LayoutParameters = rowsLayoutParams;
                if (ViewModel.PagingAndSearchEnabled)
                {
                    // The paging layout exists only when paging is enabled, and every later use of
                    // it sits behind the same flag.
                    _pagingLayout = new LinearLayout(this.Context);
                    _pagingLayout.LayoutParameters = rowsLayoutParams;
                }
            }

			if (ViewModel.PagingAndSearchEnabled)
			{
				_search = new EditText(context);
				_search.SetTextSize(ComplexUnitType.Dip, _AnswerFontSize);
				_search.SetBackgroundColor(Color.Transparent);
				_search.SetPadding(DroidUtils.Dps(10), _search.PaddingTop, DroidUtils.Dps(10), _search.PaddingBottom);
                // The listener is handed to the view, which keeps it for as long as the view lives.
                var touchListener = new AdjustResizeTouchListener(context);
                _search.SetOnTouchListener(touchListener);
                // The search box takes the base class's answer layout, so it lines up with other
                // answer inputs.
                using (var answerLayoutParams = GetAnswerLayout())
				    _search.LayoutParameters = answerLayoutParams;
				_search.SetHorizontallyScrolling(false);
				_search.SetSingleLine(true);
				_search.Gravity = GravityFlags.CenterVertical;
				this.BindingHelper.RegisterView("Search", _search);
				// It is added before the rows layout, so it comes first among this widget's
				// children.
				AddView(_search);
			}

			AddView(_rowsLayout);
	
			if (ViewModel.PagingAndSearchEnabled)
                {
                	// AddPagingButton casts each button's LayoutParameters to
                	// LinearLayout.LayoutParams, so the buttons made by ToButton must already
                	// carry params of that type.
                	_firstBtn = ViewModel.PagingFirst.ToButton(base.Context);
                	_prevBtn = ViewModel.PagingPrevious.ToButton(base.Context);
                	_nextBtn = ViewModel.PagingNext.ToButton(base.Context);
                	_lastBtn = ViewModel.PagingLast.ToButton(base.Context);
		
                	// Fill-space views split the bar into groups: space, first and previous,
                	// space, label, space, next and last, space, which keeps the label centred
                	// between the button pairs.
                	_pagingLayout.AddFillSpaceView(base.Context);
                	AddPagingButton(_firstBtn);
                	AddPagingButton(_prevBtn);
		
                	_pagingLayout.AddFillSpaceView(base.Context);
                	_pagingLabel = new TextView(base.Context);
                	_pagingLabel.SetTextSize(ComplexUnitType.Dip, _AnswerFontSize - 1);
                	_pagingLabel.Gravity = GravityFlags.Center;
                	_pagingLabel.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(5), DroidUtils.Dps(10), DroidUtils.Dps(5));
                	_pagingLabel.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
                	_pagingLayout.AddView(_pagingLabel);
		
                	_pagingLayout.AddFillSpaceView(base.Context);
                	AddPagingButton(_nextBtn);
                	AddPagingButton(_lastBtn);
                	_pagingLayout.AddFillSpaceView(base.Context);
                    AddView(_pagingLayout);
                }

				// Choose and Capture are created whether or not paging is on; Capture gets the red
				// button background.
				_ChooseButton = LayoutUtils.GetGradientButton(base.Context, ViewModel.DisplaySmall, -1);
			    this.BindingHelper.RegisterView("Choose", _ChooseButton);

				_CaptureBtn = LayoutUtils.GetGradientButton(base.Context, AppConfig.Styles.Color_RedBtnBg.ToColor(), ViewModel.DisplaySmall, -1);
			    this.BindingHelper.RegisterView("Capture", _CaptureBtn);

                AddViewsToHorizontalLayout(new List<View> { _ChooseButton, _CaptureBtn });

            ViewModel.RaiseAllBindPropertiesChanged();
            // The grid is built once here; later rebuilds happen only through the "Rows"
            // property-change handler.
            RefreshRows();
		}

		#endregion

		/// <summary>
		/// Makes a square ImageSize by ImageSize tile cropped to fill. A file that decodes to null
		/// hides the view entirely, while a decode that throws is logged and shows the not-found
		/// icon instead.
		/// </summary>
		private ImageView CreateImageView(string imgPath)
		{
			var imgView = new ImageView(base.Context);
			imgView.SetImageBitmap(null);
			imgView.SetPadding(DroidUtils.Dps(0), DroidUtils.Dps(0), DroidUtils.Dps(0), DroidUtils.Dps(0));
            using (var imgLayout = new LinearLayout.LayoutParams(ViewModel.ImageSize, ViewModel.ImageSize))
            {
                imgLayout.Gravity = GravityFlags.Center;
			   imgLayout.TopMargin = DroidUtils.Dps(10);
			   imgLayout.BottomMargin = DroidUtils.Dps(5);
			   imgView.LayoutParameters = imgLayout;
            }

			imgView.SetScaleType(ImageView.ScaleType.CenterCrop);

		try
		{
		 using (var bitmap = BitmapFactory.DecodeFile(imgPath))
		{
                    if (bitmap!=null)
		        {
			imgView.SetImageBitmap(bitmap);
		}
                    else
                    {
			imgView.Visibility = ViewStates.Gone;
		}
		}
		return imgView;

		}
		catch (Exception ex)
		{
		   // The path is attached to the exception's data so the logged error names the file that
		   // failed.
		   ex.Data["ImagePath"] = imgPath;
		   AppConfig.Logger.Error(this, ex);

		Drawable img = DroidImageLoader.GetIconImage(SystemIcon.NotFound, true);
		    imgView.SetImageDrawable(img);
		return imgView;
		}
		}


		/// <summary>
		/// Centres the button, gives it side margins, wires it to the shared click handler and
		/// appends it to the paging bar, so the call order sets the button order.
		/// </summary>
		private void AddPagingButton(Button btn)
		{
		  var layoutParams = (btn.LayoutParameters as LinearLayout.LayoutParams);
		  (layoutParams).Gravity = GravityFlags.CenterHorizontal;
		    layoutParams.SetMargins(DroidUtils.Dps(10), DroidUtils.Dps(2), DroidUtils.Dps(10), DroidUtils.Dps(2));
		
		    btn.Click += HandleButtonClick;
		    _pagingLayout.AddView(btn);
		}

		/// <summary>
		/// Clears the grid and walks ViewModel.Rows in chunks of ImagesPerRow, one horizontal
		/// layout per chunk. For example, 5 rows with 2 per row give chunks [0,1], [2,3] and [4].
		/// Afterwards it copies the paging state from the view model.
		/// </summary>
		private void RefreshRows()
		{
			_rowsLayout.RemoveAllViews();

            int i = 0;
		    while (i < ViewModel.Rows.Count)
            {
                using (var rowLayoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
                using (var itemLayoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
                using (var rowLayout = new LinearLayout(base.Context))
                {
                    rowLayoutParams.Gravity = GravityFlags.Left;
                    rowLayout.LayoutParameters = rowLayoutParams;

                    rowLayout.Orientation = Orientation.Horizontal;
                    _rowsLayout.AddView(rowLayout);

                    // The chunk ends ImagesPerRow entries after its start, or at the end of Rows,
                    // whichever comes first.
                    int endRowIndex = i + ViewModel.ImagesPerRow;
                    for (int j = i; j < ViewModel.Rows.Count && j < endRowIndex; j++)
                    {
                        // The outer counter advances inside the inner loop, including for skipped
                        // empty rows, so each row is visited exactly once.
                        i++;

                        var row = ViewModel.Rows[j];
                        var tag = 0;

                        // An empty row gets no tile but still uses a slot in its chunk, so that
                        // horizontal row shows fewer tiles.
                        if (row.Count == 0)
                            continue;

                        var itemLayout = new LinearLayout(base.Context);
                        {
                            itemLayoutParams.Gravity = GravityFlags.Left;
                            // Zero width with weight 1 makes the tiles in a horizontal row share
                            // its width equally; a lone tile spans the full width.
                            itemLayoutParams.Width = 0;
                            itemLayoutParams.Weight = 1f;
                            itemLayout.LayoutParameters = itemLayoutParams;
                            itemLayout.Orientation = Orientation.Vertical;
                            rowLayout.AddView(itemLayout);

                            // The tag is the index into ViewModel.Rows, which onItemClick reads
                            // back to pick the row to edit.
                            tag = j;
                            var image = row[0];
                            // Column 0 holds the image reference; only the text before the first
                            // '|' is passed to GetFilePath. For example, "a.jpg|x" becomes
                            // "a.jpg".
                            var photoPath = ViewModel.GetFilePath(image.Split('|')[0]);
                            var imgView = CreateImageView(photoPath);
                            itemLayout.AddView(imgView);

                            using (var textLayout = new LinearLayout(base.Context))
                            using (var layoutParams = LayoutUtils.LayoutFillWidthWrapHeight())
                            {
                                // The caption block is as wide as the image, so captions wrap
                                // under the picture instead of across the tile.
                                layoutParams.Width = ViewModel.ImageSize;
                                layoutParams.Gravity = GravityFlags.Center;
                                textLayout.LayoutParameters = layoutParams;
                                textLayout.Orientation = Orientation.Vertical;
                                itemLayout.AddView(textLayout);

                                // Each listed column index adds one caption line in list order,
                                // and every index must exist in the row.
                                foreach (var columnIndex in ViewModel.DisplayColumnIndexes)
                                {
                                    var textView = new TextView(base.Context);
                                    textView.Text = row[columnIndex];
                                    textView.TextSize = _textSize;
                                    textView.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
                                    textView.SetPadding(DroidUtils.Dps(0), DroidUtils.Dps(0), DroidUtils.Dps(0), DroidUtils.Dps(5));

                                    using (var layoutParams2 = LayoutUtils.LayoutFillWidthWrapHeight())
                                    {
                                        layoutParams2.Gravity = GravityFlags.Left;
                                        textView.LayoutParameters = layoutParams2;
                                    }

                                    textLayout.AddView(textView);

                                }
                            }

                            itemLayout.Tag = tag;
                            itemLayout.Click += onItemClick;
                        }
                    }
                }
            }

            // Runs after every rebuild, so the enabled state of the paging buttons and the label
            // text follow the current page. The bar is removed from layout when Paging_Visible is
            // false.
            if (ViewModel.PagingAndSearchEnabled)
            {
                _firstBtn.Enabled = ViewModel.PagingFirst_Enabled;
                _prevBtn.Enabled = ViewModel.PagingPrevious_Enabled;
                _pagingLabel.Text = ViewModel.PagingLabel_Text;
                _nextBtn.Enabled = ViewModel.PagingNext_Enabled;
                _lastBtn.Enabled = ViewModel.PagingLast_Enabled;
                _pagingLayout.Visibility = ViewModel.Paging_Visible
                    ? ViewStates.Visible
                    : ViewStates.Gone;
            }
		}

		private void HandleButtonClick(object sender, EventArgs e)
		{
			// The sender is matched by reference against the four stored buttons, and each command
			// runs with a null parameter.
			if (sender == _firstBtn)
				ViewModel.PagingFirst_Execute(null);
			else if (sender == _prevBtn)
				ViewModel.PagingPrevious_Execute(null);
			else if (sender == _nextBtn)
				ViewModel.PagingNext_Execute(null);
			else if (sender == _lastBtn)
				ViewModel.PagingLast_Execute(null);
		}

		protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnViewModelPropertyChanged(sender, e);

			if (e.PropertyName == "IsReadOnly")
				LayoutUtils.SetEnabledRecurse(this, true);

			// A Rows change rebuilds every tile, and the old tiles and their click subscriptions
			// are dropped along with them.
			if (e.PropertyName == "Rows")
				RefreshRows();
		}

		void onItemClick(object sender, EventArgs e)
		{
			var tag = ((sender as LinearLayout).Tag);
			// The tag is the boxed int set in RefreshRows, so unboxing to int matches the stored
			// type.
			var index = (int) tag;

			ViewModel?.RowEdit_Execute(index);
		}

#region overrides

		#region disposing

		/// <summary>
		/// Detaches the shared click handler from each paging button before disposing it. The
		/// null-conditional calls let this run when paging was never enabled and those fields
		/// stayed null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_search?.Dispose();
            _search = null;
			_ChooseButton?.Dispose();
            _ChooseButton = null;
			_CaptureBtn?.Dispose();
            _CaptureBtn = null;

            if (_firstBtn != null)
                _firstBtn.Click -= HandleButtonClick;
            if (_prevBtn != null)
                _prevBtn.Click -= HandleButtonClick;
            if (_nextBtn != null)
                _nextBtn.Click -= HandleButtonClick;
            if (_lastBtn != null)
                _lastBtn.Click -= HandleButtonClick;

			_firstBtn?.Dispose();
			_prevBtn?.Dispose();
			_nextBtn?.Dispose();
			_lastBtn?.Dispose();

            _firstBtn = _prevBtn = _nextBtn = _lastBtn = null;
			_pagingLabel?.Dispose();
            _pagingLabel = null;
			_pagingLayout?.Dispose();
            _pagingLayout = null;

			_rowsLayout?.Dispose();
            _rowsLayout = null;
			_pagingLayout?.Dispose();
            _pagingLayout = null;
		}

		#endregion

		#endregion

		#region properties

		private EditText _search;

		private Button _firstBtn;
		private Button _prevBtn;
		private Button _nextBtn;
		private Button _lastBtn;
		private LinearLayout _rowsLayout;

		private LinearLayout _pagingLayout;
		private TextView _pagingLabel;
		/// <summary>
		/// Set once in the constructor and applied to every caption created by RefreshRows.
		/// </summary>
		private readonly int _textSize;

		private Button _ChooseButton;
		private Button _CaptureBtn;
		private Button _ClearBtn;

		#endregion
	}
}
