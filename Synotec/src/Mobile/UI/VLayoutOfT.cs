/*
 * Holds the typed layout container and the view-model types behind pickers and maps: date and time
 * pickers, option pickers and their items, map annotations and selection arguments, gradient
 * points and corner radii. The pickers change state through property setters or Set, which
 * overwrites only the arguments passed, while native callbacks arrive through OnDateChange or
 * OnTimeChange, which record the event and schedule the user's handler as input.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Synotec.Mobile.Sys;
using System.Collections;
using Synotec.Common;
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Gives a typed view of VLayout's children; the indexer casts with as, so a child that is not
    /// a T reads as null.
    /// </summary>
    public class VLayout<T> : VLayout, IEnumerable<T> where T : VVisualElement
    {
        public T this[int index] => Children[index] as T;

        public VLayout() { }
        public VLayout(string name) : base() { Name = name; }
        /// <summary>
        /// Replaces the child collection with one presized for capacity; a value of zero or less
        /// leaves the list at its default size.
        /// </summary>
        public VLayout(int capacity)
        {
            _children = new VVisualElementCollection(this, capacity);
        }

        public new void Add(T child) { base.Add(child); }
        public void AddRange(IEnumerable<T> children)
        {
            Children.AddRange(children);
        }

        /// <summary>
        /// Because new hides rather than overrides, foreach over a VLayout&lt;T&gt; variable uses
        /// this DescendantEnumerator version, while a VLayout variable uses the base enumerator.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            return new DescendantEnumerator<T, IFlexItem>(Children.GetEnumerator());
        }

    }

    public class VDatePickerBase : VTextControl
    {
        DateTime _Selected = new DateTime();

        /// <summary>
        /// Maximum is fixed 100 years after the construction time; the displayed text formats
        /// Selected with the configured date format, falling back to dd-MM-yyyy.
        /// </summary>
        public VDatePickerBase()
        {
            Minimum = DateTime.MinValue;
            Maximum = CoreTime.UtcNow.AddYears(100);
            BgColor = "#FFFFFF";
            TextFn = (v) => Selected.ToString(VirtualUI.P?.Config?.DateFormat ?? "dd-MM-yyyy");
        }

        public DateTime Minimum { get; set; }
        public DateTime Maximum { get; set; }
        public DateTime Selected
        {
            get => _Selected;
            set => AssignAndSet(ref _Selected, value, nameof(Selected));
        }

        public Action<VDatePickerBase> DateChanged { get; set; }

        /// <summary>
        /// The event is recorded before the equality check, so repeats are recorded too. A null
        /// value never equals the stored date and becomes CoreTime.Now. The field is written
        /// directly, so the Selected setter is not run, and the handler is queued through
        /// ScheduleInput rather than called inline.
        /// </summary>
        public void OnDateChange(DateTime? newValue)
        {
            RecordUIEvent(newValue, nameof(OnDateChange));

            if (_Selected == newValue) return;

            _Selected = newValue ?? CoreTime.Now;

            if (DateChanged != null)
                ScheduleInput(() => DateChanged?.Invoke(this));
        }


        /// <summary>
        /// Each null argument keeps the current value, so a call changes only what it passes;
        /// Selected still goes through its setter.
        /// </summary>
        public void Set(DateTime? selected = null, int? fontSize = null, string name = null,
            Action<VDatePickerBase> dateChanged = null, Func<VControl, bool> enabledFn = null,
            Func<VTextControl, string> textfn = null, bool? excluded = null)
        {
            Selected = selected ?? Selected;
            Name = name ?? Name;
            FontSize = fontSize ?? FontSize;
            DateChanged = dateChanged ?? DateChanged;
            EnabledFn = enabledFn ?? EnabledFn;
            TextFn = textfn ?? TextFn;
            Excluded = excluded ?? Excluded;
        }
    }

    public abstract class VTimePickerBase : VTextControl
    {
        int _MinuteInterval = 0;
        DateTime _Selected = new DateTime();

        public VTimePickerBase()
        {
            BgColor = "#FFFFFF";
            TextFn = (v) => Selected.ToString(VirtualUI.P?.Config?.TimeFormat ?? "HH:mm");
        }

        /// <summary>
        /// A plain property, unlike MinuteInterval and Selected, so assigning it does not go
        /// through AssignAndSet.
        /// </summary>
        public bool Display24Hour { get; set; }
        public int MinuteInterval
        {
            get => _MinuteInterval;
            set => AssignAndSet(ref _MinuteInterval, value, nameof(MinuteInterval));
        }
        public DateTime Selected
        {
            get => _Selected;
            set => AssignAndSet(ref _Selected, value, nameof(Selected));
        }

        public Action<VTimePickerBase> TimeChanged { get; set; }

        /// <summary>
        /// Same flow as OnDateChange, except that a null value becomes a fixed midnight value.
        /// </summary>
        public void OnTimeChange(DateTime? newValue)
        {
            RecordUIEvent(newValue, nameof(OnTimeChange));

            if (_Selected == newValue) return;

            _Selected = newValue ?? new DateTime(1980, 1, 1, 0, 0, 0);

            if (TimeChanged != null)
                ScheduleInput(() => TimeChanged?.Invoke(this));
        }

        public void Set(DateTime? selected = null, int? fontSize = null, string name = null,
            bool? display24Hour = null, int? minuteInterval = null,
            Action< VTimePickerBase> timeChanged = null, Func<VControl, bool> enabledFn = null,
            Func<VTextControl, string> textfn = null, bool? excluded = null)
        {
            Selected = selected ?? Selected;
            Name = name ?? Name;
            FontSize = fontSize ?? FontSize;
            TimeChanged = timeChanged ?? TimeChanged;
            EnabledFn = enabledFn ?? EnabledFn;
            Display24Hour = display24Hour ?? Display24Hour;
            MinuteInterval = minuteInterval ?? MinuteInterval;
            TextFn = textfn ?? TextFn;
            Excluded = excluded ?? Excluded;
        }
    }

    public abstract class VPickerBase : VTextControl
    {
        string _Placeholder;
        List<VPickerItem> _Items;
        /// <summary>
        /// Sets the backing fields of BgColor and CornerRadius directly rather than through their
        /// setters, and gives a default height of 38.
        /// </summary>
        public VPickerBase()
        {
            _BgColor = "#FFFFFF";
            _CornerRadius = VirtualUI.S.CornersAll;
            Flex.Height = 38f;
        }

        public string Placeholder
        {
            // When PlaceholderFn is set it wins on every read; a value assigned meanwhile is
            // stored but not returned until the function is cleared.
            get => PlaceholderFn!=null ? PlaceholderFn(this) : _Placeholder;
            set => AssignAndSet(ref _Placeholder, value, nameof(Placeholder));
        }

        public Func<VPickerBase, string> PlaceholderFn { get; set; }


        /// <summary>
        /// Same precedence as Placeholder: ItemsFn, when set, is called on each read, so each read
        /// can yield a different list.
        /// </summary>
        [IgnoreState]
        public List<VPickerItem> Items
        {
            get => ItemsFn!=null ? ItemsFn(this) : _Items;
            set => AssignAndSet(ref _Items, value, nameof(Items));
        }

        public Func<VPickerBase, List<VPickerItem>> ItemsFn { get; set; }
    }

    public class VPickerItem
    {
        public VPickerItem() { }

        public VPickerItem(int index, string text, bool selected) : this()
        {
            Index = index;
            Text = text;
            Selected = selected;
        }

        public int Index { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
    }
    
    public class VMapAnnotation : VVisualElement, ILatLng
    {
        public VMapAnnotation()
        {
            Index = -1;
            Title = new VLabel()
            {
                FontSize = AppConfig.Styles.FontSize_M-1,
                FontColor = AppConfig.Styles.Color_TextDark,
                FontStyle = Mobile.UI.FontStyle.Bold,
            };
            Subtitle = new VLabel()
            {
                FontSize = AppConfig.Styles.FontSize_S-1,
                FontColor = AppConfig.Styles.Color_TextMediumDark,
            };
        }

        /// <summary>
        /// Assumes Title and Subtitle are non-null, which the constructor ensures unless they are
        /// later replaced with null.
        /// </summary>
        public bool HasPopup()
        {
            return Icon != null || Title.Text.HasValue() || Subtitle.Text.HasValue();
        }

        public VLabel Title { get; set; }
        public VLabel Subtitle { get; set; }
        public VImage Icon { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Index { get; set; }
        public bool Selected { get; set; }
    }

    public class MapSelectionChangedArgs
    {
        public MapSelectionChangedArgs() { }

        public MapSelectionChangedArgs(GeoPoint geoPoint, int index) : this()
        {
            this.GeoPoint = geoPoint;
            Index = index;
        }

        public GeoPoint GeoPoint { get; set; }
        /// <summary>
        /// Stays -1 with the parameterless constructor; the other constructor overwrites it.
        /// </summary>
        public int Index { get; set; } = -1;
    }

    public class GradientPoint
    {
        public string Color { get; set; }
        public double Offset { get; set; }
    }


    public class CornerRadius
    {
        public CornerRadius() { }

        /// <summary>
        /// Corners run clockwise from top-left.
        /// </summary>
        public CornerRadius(int topLeft, int topRight, int bottomRight, int bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }

        public int TopLeft { get; set; }
        public int TopRight { get; set; }
        public int BottomRight { get; set; }
        public int BottomLeft { get; set; }

        /// <summary>
        /// Also true when every corner is zero, as for None.
        /// </summary>
        public bool IsAll()
        {
            return TopLeft == TopRight && TopLeft == BottomLeft && TopLeft == BottomRight;
        }

        public bool IsTopOnly()
        {
            // Both top corners must be equal and positive and both bottom ones zero or less:
            // Top(8) passes, All(8) does not.
            return TopLeft > 0 && TopLeft == TopRight && BottomLeft <= 0 && BottomRight <= 0;
        }

        public bool IsBottomOnly()
        {
            return BottomLeft > 0 && BottomLeft == BottomRight && TopLeft <= 0 && TopRight <= 0;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain
        /// CornerRadius, then compares the four corners.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var cornerRadius = obj as CornerRadius;
            return TopLeft == cornerRadius.TopLeft &&
                TopRight == cornerRadius.TopRight &&
                BottomRight == cornerRadius.BottomRight &&
                BottomLeft == cornerRadius.BottomLeft;
        }

        /// <summary>
        /// Each access builds a fresh all-zero instance, so callers can change it without affecting
        /// others.
        /// </summary>
        public static CornerRadius None => new CornerRadius();
        public static CornerRadius All(int radius) => new CornerRadius()
        {
            TopLeft = radius,
            TopRight = radius, 
            BottomRight = radius, 
            BottomLeft = radius,
        };

        public static CornerRadius Top(int radius) => new CornerRadius()
        {
            TopLeft = radius, TopRight = radius,
        };

        public static CornerRadius Bottom(int radius) => new CornerRadius()
        {
            BottomLeft = radius, BottomRight = radius
        };
    }
}
