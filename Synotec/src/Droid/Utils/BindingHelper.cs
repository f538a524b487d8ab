/*
 * Keeps native views by prefix and ties them to whichever model last sent a property change. The
 * first change, or one from a new sender, removes the old click and date handlers and hooks every
 * registered view against the new model. Then the changed property is read by reflection and
 * applied to the views of its prefix; an empty name does this for all properties with an
 * underscore. Handlers are kept in lists so Unhook and Dispose can detach them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Mobile;
using Synotec.Mobile.UI;

namespace Synotec.Droid.Utils
{
    /// <summary>
    /// Binds native views to a view model by naming convention: a view registered under a prefix
    /// shows the model's "prefix_Text", "_Hint", "_Visible", "_Enabled", "_ImagePath" and "_Date"
    /// properties, a tap runs "prefix_Command" or "prefix_Execute", and a date picker writes its
    /// date back to "prefix_Date". The model is the sender of the property changes handed in.
    /// </summary>
    public class BindingHelper : IDisposable
    {
        /// <summary>
        /// Views per prefix; a view registered twice is listed twice, so it gets each value and
        /// handler twice.
        /// </summary>
        readonly Dictionary<string, List<View>> _views = new Dictionary<string, List<View>>();
        readonly List<(View view, EventHandler handler)> _clicks = new List<(View, EventHandler)>();
        readonly List<(DatePicker picker, EventHandler<DatePicker.DateChangedEventArgs> handler)> _dates = new List<(DatePicker, EventHandler<DatePicker.DateChangedEventArgs>)>();
        Context _context;
        /// <summary>
        /// Model of the last property change; null until the first one, so views registered earlier
        /// are hooked only when it arrives.
        /// </summary>
        object _source;

        public BindingHelper(Context context)
        {
            _context = context;
        }

        public void RegisterView(string prefix, View view)
        {
            if (view == null)
                return;
            if (!_views.TryGetValue(prefix, out var views))
                _views[prefix] = views = new List<View>();
            views.Add(view);
            if (_source != null)
                Hook(prefix, view);
        }

        /// <summary>
        /// Pushes the changed property to the views of its prefix; an empty name pushes them all.
        /// </summary>
        public void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null)
                return;
            // A new sender may have other commands and date properties, so the handlers are
            // rebuilt against its type.
            if (sender != _source)
            {
                Unhook();
                _source = sender;
                foreach (var kv in _views)
                    foreach (var view in kv.Value)
                        Hook(kv.Key, view);
            }

            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (var property in sender.GetType().GetProperties().Where(p => p.Name.Contains('_')))
                    Push(property.Name);
                return;
            }
            Push(e.PropertyName);
        }

        void Push(string propertyName)
        {
            var split = propertyName.LastIndexOf('_');
            // The prefix is everything before the last underscore: "Order_Item_Visible" gives
            // prefix "Order_Item" and member "Visible". Names without an underscore, names
            // starting with one, and prefixes with no views are skipped.
            if (split <= 0 || !_views.TryGetValue(propertyName.Substring(0, split), out var views))
                return;
            var property = _source.GetType().GetProperty(propertyName);
            if (property == null)
                return;
            var value = property.GetValue(_source);
            var member = propertyName.Substring(split + 1);
            foreach (var view in views)
                Apply(view, member, value);
        }

        static void Apply(View view, string member, object value)
        {
            switch (member)
            {
                case "Text":
                    // Text is set only when it differs, so an unchanged value does not rewrite the
                    // view; null shows as empty.
                    if (view is TextView text && text.Text != (value?.ToString() ?? string.Empty))
                        text.Text = value?.ToString() ?? string.Empty;
                    break;
                case "Hint":
                    if (view is TextView hint)
                        hint.Hint = value as string;
                    break;
                case "Visible":
                    // Gone also frees the view's space in the layout; a value that is not a bool
                    // leaves visibility as it is.
                    if (value is bool visible)
                        view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                    break;
                case "Enabled":
                    if (value is bool enabled)
                        view.Enabled = enabled;
                    break;
                case "ImagePath":
                    if (view is ImageView image)
                    {
                        // The previous bitmap is freed first, so an empty or non-string path
                        // leaves the view blank.
                        image.RecycleBitmap();
                        if (value is string path && path.Length > 0)
                            image.SetImageBitmap(path.LoadAndResizeBitmap(AppConfig.DeviceInfo.ScreenWidth.Dps()));
                    }
                    break;
                case "Date":
                    if (view is DatePicker picker && value is DateTime date)
                        picker.UpdateDate(date.Year, date.Month - 1, date.Day);
                    break;
            }
        }

        void Hook(string prefix, View view)
        {
            var type = _source.GetType();
            // A tap is hooked only when the model type has a command property or an execute method
            // for the prefix when Hook runs.
            if (type.GetProperty(prefix + "_Command") != null || type.GetMethod(prefix + "_Execute") != null)
            {
                EventHandler click = (s, e) => Execute(prefix);
                view.Click += click;
                _clicks.Add((view, click));
            }
            if (view is DatePicker picker && type.GetProperty(prefix + "_Date")?.CanWrite == true)
            {
                EventHandler<DatePicker.DateChangedEventArgs> changed = (s, e) =>
                    type.GetProperty(prefix + "_Date").SetValue(_source, new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth));
                picker.DateChanged += changed;
                _dates.Add((picker, changed));
            }
        }

        void Execute(string prefix)
        {
            // The model is read at tap time; with no model held, nothing runs.
            var source = _source;
            if (source == null)
                return;
            // A command property wins over the method, and the command runs only when CanExecute
            // allows it.
            if (source.GetType().GetProperty(prefix + "_Command")?.GetValue(source) is ICommand command)
            {
                if (command.CanExecute(null))
                    command.Execute(null);
                return;
            }
            var method = source.GetType().GetMethod(prefix + "_Execute");
            var parameters = method?.GetParameters();
            // Value-type parameters get their default value, such as 0 or false, and the others
            // null; without such a method nothing is invoked.
            method?.Invoke(source, parameters.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }

        void Unhook()
        {
            // Views stay registered; only handlers are removed, to be rebuilt by the next Hook
            // pass.
            foreach (var (view, handler) in _clicks)
                view.Click -= handler;
            foreach (var (picker, handler) in _dates)
                picker.DateChanged -= handler;
            _clicks.Clear();
            _dates.Clear();
        }

        public void Dispose()
        {
            Unhook();
            _views.Clear();
            _source = null;
            _context = null;
        }
    }
}
