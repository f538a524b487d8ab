/*
 * Holds flex-layout settings for a layout item, plus small value types and helpers around them.
 * The FlexSettings setters compare the new value with the stored one; on a change, once an item is
 * bound through Init, they ask that item to queue a layout. Getters return a matching ...Fn
 * delegate's result instead of the stored value when that delegate is set. FlexBasis and
 * FlexSpacing model a basis and four-sided spacing, FlexExtensions build spacings from ints, and
 * FloatUtil compares floats with a tolerance that grows with their size.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ServiceStack.Text;

#nullable enable

namespace Synotec.Mobile.UI;

/// <summary>
/// A default FlexBasis, which the Auto field holds unless assigned, has both flags false and so
/// reports IsAuto. A constructed basis is either a length or, with isRelative set, a relative
/// value.
/// </summary>
public struct FlexBasis
{
    private readonly bool _isLength;
    
    public static FlexBasis Auto;

    public bool IsRelative { get; private set; }
    
    public bool IsAuto => !_isLength && !IsRelative;
    
    public float Length { get; private set; }

    public FlexBasis(float length, bool isRelative = false)
    {
        Length = length;
        _isLength = !isRelative;
        IsRelative = isRelative;
    }

    public override string ToString()
    {
        // For example, new FlexBasis(50) prints "Length(50)", and new FlexBasis(0.5f, true) prints
        // "Relative(0.5)".
        return IsAuto
            ? "Auto"
            : $"{((_isLength ? "Length" : "Relative"))}({Length})";
    }
}

/// <summary>
/// Padding, Margin.
/// Calculating edges where a <see cref="float"/> is not provided, the reference is doubled
/// <code>
///     new Spacing(10) -> (all: 10), equivalent to -> new(10, 10)
///     new Spacing(20, 10) -> (left/right: 20, top/bottom: 10)
///     new Spacing(5, 3, 4, 2) -> (left: 5, top: 3, right: 4, bottom: 2)
/// </code>
/// </summary>
public struct FlexSpacing
{
    public float Left { get; set; }
    public float Top { get; set; }
    public float Right { get; set; }
    public float Bottom { get; set; }
    
    public FlexSpacing(float ltrb)
        : this(ltrb, ltrb, ltrb, ltrb)
    {
    }

    public FlexSpacing(float lr, float tb)
        : this(lr, tb, lr, tb)
    {
    }
    
    public FlexSpacing(float left, float top, float right, float bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public bool Empty => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
    
    /// <summary>
    /// Passing true sums top and bottom, and false sums left and right. For example, new
    /// FlexSpacing(20, 10) gives 20 vertically and 40 horizontally.
    /// </summary>
    public float Thickness(bool vertical) => vertical ? Top + Bottom : Left + Right;

    public float Vertical() => Thickness(true);
    public float Horizontal() => Thickness(false);

    public override string ToString()
    {
        return $"l:{Left} t:{Top} r:{Right} b:{Bottom}";
    }
}

public class FlexSettings : IDisposable
{
    /// <summary>
    /// SetBounds writes the width to index 2 and the height to index 3.
    /// </summary>
    public float[] Frame { get; } = new float[4];
    
    public FlexAlign AlignContent { get; set; } = FlexAlign.Stretch;
    public FlexAlign AlignItems { get; set; } = FlexAlign.Stretch;
    public FlexAlign AlignSelf { get; set; } = FlexAlign.Auto;
    public FlexBasis Basis { get; set; } = FlexBasis.Auto;
    /// <summary>
    /// NaN marks an unset size. Because float.Equals treats NaN as equal to NaN, assigning NaN over
    /// NaN queues no layout.
    /// </summary>
    private float _height = float.NaN;
    private float _minHeight = float.NaN;
    private float _maxHeight = float.NaN;
    public FlexAlign Justify { get; set; } = FlexAlign.Start;
    public float Shrink { get; set; } = 1;
    private float _width = float.NaN;
    private float _minWidth = float.NaN;
    private float _maxWidth = float.NaN;

    public FlexSettings()
    { }
    
    public FlexSettings(float width = float.NaN, float height = float.NaN, float minHeight = float.NaN)
    {
        Width = width;
        Height = height;
        MinHeight = minHeight;
    }

    /// <summary>
    /// Binds the item that receives QueueLayout calls and whose parent Order updates, then returns
    /// this for chaining. Setters called before this only store their values.
    /// </summary>
    public FlexSettings Init(IFlexItem item)
    {
        _item = item;
        return this;
    }
    
    public bool OrderChildren { get; set; }
    public FlexDirection Direction { get; set; }
    
    private float _grow;
    public float Grow
    {
        // When GrowFn is set, its result is returned even after Grow is assigned. The other ...Fn
        // delegates behave the same way.
        get => GrowFn?.Invoke() ?? _grow;
        set => this.AssignAndQueueLayout(ref _grow, value);
    }
    public Func<float>? GrowFn { get; set; }
    public float Height
    {
        get => HeightFn?.Invoke() ?? _height;
        set => this.AssignAndQueueLayout(ref _height, value);
    }
    public Func<float>? HeightFn { get; set; }
    public float MinHeight
    {
        get => MinHeightFn?.Invoke() ?? _minHeight;
        set => this.AssignAndQueueLayout(ref _minHeight, value);
    }
    public Func<float>? MinHeightFn { get; set; }
    public float MaxHeight
    {
        get => MaxHeightFn?.Invoke() ?? _maxHeight;
        set => this.AssignAndQueueLayout(ref _maxHeight, value);
    }
    public Func<float>? MaxHeightFn { get; set; }
    private FlexSpacing _margin;
    public FlexSpacing Margin
    {
        get => MarginFn?.Invoke() ?? _margin;
        set => this.AssignAndQueueLayout(ref _margin, value);
    }
    public Func<FlexSpacing>? MarginFn { get; set; }
    private int _order;
    public int Order
    {
        get => _order;
        set
        {
            // A non-zero order flags the parent to order its children. The flag is never cleared
            // here, and Order queues no layout.
            if ((_order = value) != 0)
            {
                if (_item?.Parent != null)
                {
                    _item.Parent.Flex.OrderChildren = true;
                }
            }
        }
    }
    private FlexSpacing _padding;
    public FlexSpacing Padding
    {
        get => PaddingFn?.Invoke() ?? _padding;
        set => this.AssignAndQueueLayout(ref _padding, value);
    }
    public Func<FlexSpacing>? PaddingFn { get; set; }
    public FlexSpacing? Position { get; set; }
    public float Width
    {
        get => WidthFn?.Invoke() ?? _width;
        set => this.AssignAndQueueLayout(ref _width, value);
    }
    public Func<float>? WidthFn { get; set; }
    public float MinWidth
    {
        get => MinWidthFn?.Invoke() ?? _minWidth;
        set => this.AssignAndQueueLayout(ref _minWidth, value);
    }
    public Func<float>? MinWidthFn { get; set; }
    public float MaxWidth
    {
        get => MaxWidthFn?.Invoke() ?? _maxWidth;
        set => this.AssignAndQueueLayout(ref _maxWidth, value);
    }
    public Func<float>? MaxWidthFn { get; set; }
    public FlexWrap Wrap { get; set; }
    public FlexPreempt PreemptLayout { get; set; }
    
    /// <summary>
    /// Compares through the getters, so an active WidthFn or HeightFn affects whether anything
    /// counts as changed.
    /// </summary>
    public void SetBounds(float width, float height, bool? viewportOnly = null)
    {
        if (Width == width && Height == height)
        {
            return;
        }
        
        // When not given, viewportOnly is true exactly when only the height changed.
        viewportOnly ??= Width == width;
        // Writes the backing fields directly, so only one layout is queued, under the name
        // SetBounds.
        _width = Frame[2] = width;
        _height = Frame[3] = height;
        _item?.QueueLayout(nameof(SetBounds), viewportOnly.Value);
    }
    
    /// <summary>
    /// For value types prop is never null, so only Equals decides whether the value changed. On a
    /// change, a layout is queued under the calling property's name, such as "Width". If both
    /// values are null, the value is still assigned and a layout is queued.
    /// </summary>
    protected void AssignAndQueueLayout<T>(ref T prop, T value,
        [CallerMemberName] string propName = "")
    {
        if (prop != null || value != null)
        {
            if (prop?.Equals(value) == true)
            {
                return;
            }
        }

        prop = value;
        _item?.QueueLayout(propName, false);
    }
    
    private IFlexItem? _item;

    public void Dispose()
    {
        _item = null;
    }

    public override string ToString()
    {
        // Delegate-typed properties print as HasName:true or false, and null values print as
        // Name:null. Values whose text contains ':' are wrapped in braces, so a nested FlexSpacing
        // stays grouped.
        var props = VPropertyManager.GetAllProperties(GetType())
            .Select(p => p.Value)
            .Where(p => p.PropertyType != null)
            .Select(p =>
            {
                var value = p.GetValue(this);
                return typeof(MulticastDelegate).IsAssignableFrom(p.PropertyType)
                    ? $"Has{p.Name}:{value != null}"
                    : value == null
                        ? $"{p.Name}:null"
                        : $"{p.Name}:" + (value.ToString()!.Contains(":")
                            ? "{" + value + "}"
                            : value);
            });
        return props.Join(", ");
    }
}

public static class FlexExtensions
{
    public static FlexSpacing All(this int thick)
        => new(thick);
    /// <summary>
    /// For example, 8.AllButBottom() gives left, top and right 8 and bottom 0.
    /// </summary>
    public static FlexSpacing AllButBottom(this int thick, int bottom = 0)
        => new(thick, thick, thick, bottom);
    public static FlexSpacing AllButTop(this int thick, int top = 0)
        => new(thick, top, thick, thick);
    public static FlexSpacing AllButLeft(this int thick, int left = 0)
        => new(left, thick, thick, thick);
    public static FlexSpacing AllButRight(this int thick, int right = 0)
        => new(thick, thick, right, thick);
    public static FlexSpacing Left(this int thick)
        => new(thick, 0, 0, 0);
    public static FlexSpacing Top(this int thick)
        => new(0, thick, 0, 0);
    public static FlexSpacing Right(this int thick)
        => new(0, 0, thick, 0);
    public static FlexSpacing Bottom(this int thick)
        => new(0, 0, 0, thick);
    public static FlexSpacing LeftRight(this int thick)
        => new(thick, 0, thick, 0);
    public static FlexSpacing TopBottom(this int thick)
        => new(0, thick, 0, thick);
}

static internal class FloatUtil
{
    internal const float EPSILON = 2.220446e-07f;
    /// <summary>
    /// Equal values, including equal infinities, return true at once, while NaN is never close to
    /// anything. Otherwise the tolerance is (|a| + |b| + 10) × 2.220446e-7, so it is at least about
    /// 2.2e-6. For 1 and 1.000001 the tolerance is about 2.66e-6 and the difference about 1e-6, so
    /// the two count as close.
    /// </summary>
    public static bool IsCloseTo(this float value1, float value2)
    {
        if (value1 == value2)
        {
            return true;
        }
        double tolerance = (System.Math.Abs(value1) + System.Math.Abs(value2) + 10.0) * 2.220446049250313e-07;
        float difference = value1 - value2;
        return (0.0 - tolerance) < difference && tolerance > difference;
    }
    
    public static bool LessThan(this float value1, float value2)
    {
        // True only when value1 is below value2 by more than the tolerance.
        return value1 < value2 && !IsCloseTo(value1, value2);
    }

    public static bool GreaterThan(this float value1, float value2)
    {
        return value1 > value2 && !IsCloseTo(value1, value2);
    }
    
    public static bool LessThanOrCloseTo(this float value1, float value2)
    {
        return value1 < value2 || IsCloseTo(value1, value2);
    }
    
    public static bool GreaterThanOrCloseTo(this float value1, float value2)
    {
        return value1 > value2 || IsCloseTo(value1, value2);
    }
}
