// Stand-in for AndroidX: the AndroidX.AppCompat.App surface the app calls, running headless.
using System;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
	public class AlertDialog : AppCompatDialog
	{
		internal AlertDialog (Context context) : base (context) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _dialog;

			public Builder (Context context)
			{
				_dialog = new AlertDialog (context);
			}

			public virtual AlertDialog Create () => _dialog;

			public virtual Builder SetCancelable (bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			/// <summary>
			/// The attribute is ignored here, while AppCompat's builder uses it to set the dialog's
			/// icon.
			/// </summary>
			public virtual Builder SetIconAttribute (int attrId) => this;

			public Builder SetTitle (string title)
			{
				_dialog.Title = title;
				return this;
			}

			public virtual Builder SetView (View view)
			{
				_dialog.View = view;
				return this;
			}
		}
	}

	public class AppCompatDialog : AndroidX.Activity.ComponentDialog
	{
		internal AppCompatDialog (Context context) : base (context) { }
	}
}
