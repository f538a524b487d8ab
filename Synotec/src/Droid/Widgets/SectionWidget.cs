/*
 * Shows a section break made of an image view bound to ImageDisplay and a 2dp divider line
 * coloured by the model's BgColor. When Answer_Text changes, the visibility of the divider and the
 * image is worked out again. A ShowIcon change loads the icon into the image. Background colour
 * refreshes are copied onto the image, and a read-only change keeps the image enabled.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using Synotec.Mobile.ViewModels.FormWidgets;
using Synotec.Mobile.Workers;

namespace Synotec.Droid.Widgets
{
	public class SectionWidget : QuestionWidget<SectionWidgetVM>
	{

		private ImageView _ImageView;
		private View _Divider;

		public SectionWidget(Activity context, SectionWidgetVM viewmodel) : base(context, viewmodel)
		{
			_ImageView = new ImageView(Context);
			// Starts with no bitmap; the binding or a ShowIcon change fills it in.
			_ImageView.SetImageBitmap(null);
			_ImageView.SetPadding(DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10), DroidUtils.Dps(10));
			_ImageView.SetAdjustViewBounds(true);
			BindingHelper.RegisterView("ImageDisplay", _ImageView);
			AddView(_ImageView);

			_Divider = new View(Context);
			using (var dividerLp = LayoutUtils.LayoutFillWidthWrapHeight())
			{
				// The line is 2dp high with 20dp of space above and below it.
				dividerLp.Height = DroidUtils.Dps(2);
				dividerLp.SetMargins(0, DroidUtils.Dps(20), 0, DroidUtils.Dps(20));
				_Divider.LayoutParameters = dividerLp;
			}
			_Divider.SetBackgroundColor(ViewModel.Model.BgColor.ToColor());
			AddView(_Divider);

			_Divider.Visibility = ViewModel.DisplayAsDivider ? ViewStates.Visible : ViewStates.Gone;

			ViewModel.RaiseAllBindPropertiesChanged();
		}

		protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnViewModelPropertyChanged(sender, e);
			// Returns early, so going read-only never disables the image and does not recompute
			// visibility.
			if (e.PropertyName == "IsReadOnly")
			{
				if (_ImageView != null)
					_ImageView.Enabled = true;
				return;
			}

			// Answer_Text is the trigger for rechecking both the divider and image visibility.
			if (e.PropertyName == "Answer_Text")
			{
				_Divider.Visibility = ViewModel.DisplayAsDivider ? ViewStates.Visible : ViewStates.Gone;
				_ImageView.Visibility = ViewModel.ImageDisplay_Visible ? ViewStates.Visible : ViewStates.Gone;
			}
			else if (e.PropertyName == "ShowIcon")
			{
				// Only the true case is handled; turning the icon off does not hide the image
				// here.
				if (ViewModel.ImageDisplay_ShowIcon)
				{
					var icon = DroidImageLoader.GetIconImage(ViewModel.ImageDisplay_Icon, true);
					_ImageView.SetImageDrawable(icon);

					_ImageView.Visibility = ViewStates.Visible;
				}
			}
		}

		/// <summary>
		/// The image's 10dp padding area takes the same colour as the widget instead of staying
		/// transparent.
		/// </summary>
		protected override Color RefreshBackgroundColor()
		{
			var color = base.RefreshBackgroundColor();
			if (_ImageView != null) _ImageView.SetBackgroundColor(color);
			return color;
		}

		public override void SetOnLongClickListener(View.IOnLongClickListener l)
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The bitmap is recycled before the image view is disposed, so the view stops holding
			// it.
			if (disposing)
			{
				if (_ImageView != null) DroidUtils.RecycleBitmap(_ImageView);
				_ImageView.DisposeIfNotNull();
				_ImageView = null;
			}
		}



	}



}
