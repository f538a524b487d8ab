/*
 * Base class that gives virtual UI code short unqualified names for the UI enum members and for
 * app-wide services, so derived classes can write Bold, Column or S directly. The constants are
 * compile-time aliases of enum members of the same names. The static accessors read
 * AppStrings.Current and AppConfig on every access, so they return whatever those hold at the
 * moment of the call. Dispose is the only instance behaviour.
 */
using System;
using Synotec.Common;

namespace Synotec.Mobile.UI
{
    public abstract class VirtualUI : IDisposable
    {
        public const FontStyle Normal = UI.FontStyle.Normal;
        public const FontStyle Bold = UI.FontStyle.Bold;
        public const FontStyle Italic = UI.FontStyle.Italic;

        public const Align Left = UI.Align.Left;
        public const Align Middle = UI.Align.Middle;
        public const Align Right = UI.Align.Right;

        public const Size Large = UI.Size.Large;
        public const Size Medium = UI.Size.Medium;
        public const Size Small = UI.Size.Small;

        public const FlexDirection Row = UI.FlexDirection.Row;
        public const FlexDirection RowReverse = UI.FlexDirection.RowReverse;
        public const FlexDirection Column = UI.FlexDirection.Column;
        public const FlexDirection ColumnReverse = UI.FlexDirection.ColumnReverse;

        public const FlexAlign Start = UI.FlexAlign.Start;
        public const FlexAlign Center = UI.FlexAlign.Center;
        public const FlexAlign End = UI.FlexAlign.End;
        public const FlexAlign Stretch = UI.FlexAlign.Stretch;
        public const FlexAlign SpaceEvenly = UI.FlexAlign.SpaceEvenly;
        public const FlexAlign SpaceAround = UI.FlexAlign.SpaceAround;
        public const FlexAlign SpaceBetween = UI.FlexAlign.SpaceBetween;

        public const FlexWrap NoWrap = UI.FlexWrap.NoWrap;
        public const FlexWrap Wrap = UI.FlexWrap.Wrap;
        public const FlexWrap WrapReverse = UI.FlexWrap.WrapReverse;

        /// <summary>
        /// Static, so every element shares the same strings, styles, provider and device info
        /// through T, S, P and D.
        /// </summary>
        public static AppStrings T => AppStrings.Current;
        public static Abstraction.StylesBase S => AppConfig.Styles;
        public static Models.Provider P => AppConfig.Provider;
        public static Abstraction.DeviceBase D => AppConfig.DeviceInfo;


        /// <summary>
        /// Suppresses finalisation; overrides such as VElement's add their own detach logic.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
