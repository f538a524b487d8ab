// Stand-in for Android's LayoutInflater: builds views from the app's layout XML and R.txt, which the app's build copies to res/ in the output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly string ResDir = Path.Combine (AppContext.BaseDirectory, "res");
		static Dictionary<string, int> _symbols;
		readonly Context _context;

		protected LayoutInflater (Context context)
		{
			_context = context;
		}

		/// <summary>"type/name" -> resource id, read from R.txt (the "int[] styleable" lines are skipped).</summary>
		static Dictionary<string, int> Symbols => _symbols ??= File.ReadLines (Path.Combine (ResDir, "R.txt"))
			.Select (l => l.Split (' ')).Where (p => p [0] == "int")
			.ToDictionary (p => p [1] + "/" + p [2], p => Convert.ToInt32 (p [3], 16));

		public static LayoutInflater From (Context context)
		{
			return new LayoutInflater (context);
		}

		public virtual View Inflate (int resource, ViewGroup root)
		{
			return Inflate (resource, root, root != null);
		}

		/// <summary>Builds the layout's view tree; attached to root (and root returned) when attachToRoot.</summary>
		public virtual View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var name = Symbols.First (s => s.Value == resource && s.Key.StartsWith ("layout/")).Key.Substring ("layout/".Length);
			var view = Create (XElement.Load (Path.Combine (ResDir, "layout", name + ".xml")));
			if (root == null || !attachToRoot)
				return view;
			root.AddView (view);
			return root;
		}

		/// <summary>Element name -> Android.Widget / Android.Views type, or a fully qualified custom view; sets id, visibility, text, hint, orientation.</summary>
		View Create (XElement element)
		{
			var name = element.Name.LocalName;
			var type = name.Contains ('.')
				? AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (name, false, true)).First (t => t != null)
				: typeof (View).Assembly.GetType ("Android.Widget." + name) ?? typeof (View).Assembly.GetType ("Android.Views." + name);
			var view = (View) Activator.CreateInstance (type, _context);
			string Attr (string attr) => (string) element.Attribute (AndroidNs + attr);

			if (Attr ("id") is string id)
				view.Id = Symbols ["id/" + id.Substring (id.IndexOf ('/') + 1)];
			if (Attr ("visibility") is string visibility)
				view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? (ViewStates) 4 : ViewStates.Visible;
			if (view is TextView textView) {
				if (Attr ("text") is string text)
					textView.Text = text;
				if (Attr ("hint") is string hint)
					textView.Hint = hint;
			}
			if (view is LinearLayout linearLayout && Attr ("orientation") is string orientation)
				linearLayout.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
			foreach (var child in element.Elements ())
				((ViewGroup) view).AddView (Create (child));
			return view;
		}
	}
}
