/*
 * Backs Android list views with an ObservableCollection: every change to the collection clears the
 * adapter and re-adds all items on the UI thread. GetView inflates either a custom row layout,
 * finding its text view by id, or a layout whose root is itself the TextView. It keeps the found
 * views in a ViewHolder stored in the row's Tag and alternates grey and white selectors. For
 * SubHeadingLayout it splits each item's text into a title and a description and shows the
 * IDisplayable sub-heading and icon. AlertsButtonAdapter renders each string as a gradient button
 * for the custom alert dialog in LayoutUtils.
 */
using System.Collections.Specialized;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Synotec.Common.ServiceModel.Screens;
using Android.App;
using System.Linq;
using System.Collections.ObjectModel;
using Android.Graphics;
using Synotec.Droid.UI;
using Synotec.Mobile;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using Java.Lang;

namespace Synotec.Droid.Utils
{
	public class ObservableAdapter<T> : ArrayAdapter<T>
	{
		/// <summary>
		/// _resourceId of 0 means _textResourceId is inflated as the whole row.
		/// </summary>
		protected Context _context;
		int _resourceId, _textResourceId;
		protected ObservableCollection<T> _collection;

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag. Description, SubHeading
        /// and Icon are filled lazily, and only for SubHeadingLayout rows.
        /// </summary>
        internal class ViewHolder : Java.Lang.Object
        {
	        internal TextView Text { get; set; }
	        internal ImageView Icon { get; set; }
	        internal TextView Description { get; set; }
	        internal TextView SubHeading { get; set; }
        }
		protected LayoutInflater _inflater;

		/// <summary>
		/// A null collection leaves the adapter without a change subscription.
		/// </summary>
		void Init(Context context, int resourceId, int textResourceId, ObservableCollection<T> collection)
		{
			_context = context;
			_resourceId = resourceId;
			_textResourceId = textResourceId;
			_collection = collection;
            if (_collection != null)
                _collection.CollectionChanged += OnCollectionChanged;
			_inflater = LayoutInflater.From(_context);
		}

		/// <summary>
		/// The whole list is rebuilt rather than applying the change delta. RunOnUiThread requires
		/// the adapter's Context to be an Activity.
		/// </summary>
		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			((Context as Activity)).RunOnUiThread(() =>
			{
				Clear();
				foreach (var item in _collection)
					Add(item);
				NotifyDataSetChanged();
			});
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
		    // A recycled row carries its holder in Tag, so views are looked up only when a row is
		    // first inflated.
		    var viewHolder = convertView == null ? new ObservableAdapter<T>.ViewHolder() : (ObservableAdapter<T>.ViewHolder) convertView.Tag;
            if (convertView == null)
            {
                convertView = _inflater.Inflate(_resourceId != 0 ? _resourceId : _textResourceId, null);
                viewHolder.Text = _resourceId != 0 ? convertView.FindViewById<TextView>(_textResourceId) : convertView as TextView;
    		    convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = (ObservableAdapter<T>.ViewHolder) convertView.Tag;
            }

            // A position past the collection's end returns the row unchanged, without text,
            // background or icon updates.
            if (_collection.Count > position)
                viewHolder.Text.Text = _collection[position].ToString();
            else
                return convertView;
            // Rows alternate by position: 0 and 2 get the grey selector, 1 and 3 the white one.
            if (position % 2 == 0)
                convertView.SetBackgroundResource(Resource.Drawable.greylistselector);
            else
                convertView.SetBackgroundResource(Resource.Drawable.whitelistselector);


            if (_resourceId == Resource.Layout.SubHeadingLayout)
            {
                if (viewHolder.Description == null)
                    viewHolder.Description = convertView.FindViewById<TextView>(Resource.Id.optionAccessory);
                if (viewHolder.SubHeading == null)
                    viewHolder.SubHeading = convertView.FindViewById<TextView>(Resource.Id.subHeading);
                // "Name\nLine2\nLine3" gives the title "Name" and the description "Line2\nLine3".
                // The Substring call drops the newline added after the last line, and a single
                // line hides the description.
                var lines = _collection[position].ToString().Split('\n');
                viewHolder.Text.Text = lines[0];
                if (lines.Length > 1)
                {
                    var desc = "";
                    for (int i = 1; i < lines.Length; i++)
                    {
                        desc += lines[i] + "\n";
                    }
                    desc = desc.Substring(0, desc.Length - 1);
                    viewHolder.Description.Text = desc;
                    viewHolder.Description.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    viewHolder.Description.Text = "";
                    viewHolder.Description.Visibility = Android.Views.ViewStates.Gone;
                }

                // Items shown with SubHeadingLayout must implement IDisplayable, because
                // SubHeading is read without a null check.
                var disp = _collection[position] as IDisplayable;
                viewHolder.SubHeading.Text = disp.SubHeading;
                viewHolder.SubHeading.Visibility = ViewStates.Visible;
            }
            // If the item contains an icon we load the resource here
            var disp2 = _collection[position] as IDisplayable;
            if (disp2 != null && !ScreenUtils.IsEmptyIcon(disp2.Icon))
            {
                if (_resourceId == Resource.Layout.SubHeadingLayout && viewHolder.Icon == null)
		        {
			        viewHolder.Icon = convertView.FindViewById<ImageView>(Resource.Id.optionIcon);
		        }
		        // Icons are shown only with SubHeadingLayout, and for other layouts
		        // viewHolder.Icon stays null.
		        if (_resourceId == Resource.Layout.SubHeadingLayout)
		        {
                	viewHolder.Icon.Visibility = Android.Views.ViewStates.Visible;
                    // we must dispose these as they can leak memory (only from inside adapters)
                    var drawable = DroidImageLoader.GetIconImage(disp2.Icon);
                    try
                    {
                        viewHolder.Icon.SetImageDrawable(drawable);
                    }
                    finally
                    {
                        drawable?.Dispose();
                    }
                }
            }
            else if (viewHolder.Icon != null)
            {
                viewHolder.Icon.SetImageDrawable(null);
                viewHolder.Icon.Visibility = Android.Views.ViewStates.Gone;
            }
			return convertView;
		}
	}
	
	public class AlertsButtonAdapter : ArrayAdapter<string>
	{
	    private int _minButtonWidth;

        public AlertsButtonAdapter(Context context, string[] items) : base(context, global::Android.Resource.Layout.SimpleListItem1, items)
        {
            // The minimum width is 10 per character of the longest item, clamped to 150..260 and
            // later converted with Dps. Lengths 8, 20 and 30 give 150, 200 and 260. An empty items
            // array makes Max throw.
            var maxLen = items.Max(i => i.Length);
            _minButtonWidth = System.Math.Min(260, System.Math.Max(150, maxLen * 10));
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is ignored, so every call inflates a new button row.
            var btnone = LayoutInflater.From(Context).Inflate(Resource.Layout.FormAlertButton, null);
            var btn = btnone.FindViewById<PressedAlphaButton>(Resource.Id.alert_option1);
            btn.SetDefaultWidgetButtonLayout(false);
            btn.Text = base.GetItem(position);
            btn.SetMinimumWidth(_minButtonWidth.Dps());
			// Only the managed wrapper is disposed here, after the button has taken the
			// background.
			using (var background = LayoutUtils.GetGradientBtnBackground(AppConfig.Styles.Color_DefaultBtnBg.ToColor(),
				AppConfig.Styles.CornersAll))
            {
	            btn.SetBackgroundDrawable(background);
            }
            return btnone;
        }
	}
}
