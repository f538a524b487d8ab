/*
 * Builds an alert dialog whose body is a vertical stack of rows, each holding up to PerRow
 * fixed-size colour swatches. The constructor fixes the swatch order once. Show lays out the
 * swatches, and each swatch's click handler dismisses the dialog before reporting its own colour.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using Synotec.Droid.Utils;
using Color = Android.Graphics.Color;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Dialog of colour swatches, the current colour first; tapping one raises ColorChanged and
    /// closes the dialog.
    /// </summary>
    public class ColorPickerDialog
    {
        const int PerRow = 5;
        static readonly string[] Palette = { "#000000", "#FFFFFF", "#808080", "#FF0000", "#FF8000", "#FFFF00", "#00A000", "#00C0C0", "#0000FF", "#8000FF" };

        readonly Context _context;
        readonly Color[] _colors;
        AlertDialog _dialog;

        public event EventHandler<ColorChangedEventArgs> ColorChanged;

        public ColorPickerDialog(Context context, Color initial)
        {
            _context = context;
            // The initial colour is removed from the palette so it appears only once: if it
            // matches a palette entry there are 10 swatches, otherwise 11.
            _colors = new[] { initial }.Concat(Palette.Select(p => p.ToColor()).Where(c => c != initial)).ToArray();
        }

        public void Show()
        {
            var layout = new LinearLayout(_context) { Orientation = Orientation.Vertical };
            LinearLayout row = null;
            for (int i = 0; i < _colors.Length; i++)
            {
                // A new row starts at i = 0, 5 and 10, so 11 swatches give rows of 5, 5 and 1.
                if (i % PerRow == 0)
                {
                    row = new LinearLayout(_context) { Orientation = Orientation.Horizontal };
                    layout.AddView(row);
                }
                // Declared inside the loop body, so each click handler captures its own swatch's
                // colour rather than the last one.
                var color = _colors[i];
                var swatch = new View(_context);
                swatch.SetBackgroundColor(color);
                var lp = new LinearLayout.LayoutParams(40.Dps(), 40.Dps());
                lp.SetMargins(4.Dps(), 4.Dps(), 4.Dps(), 4.Dps());
                swatch.LayoutParameters = lp;
                swatch.Click += (s, e) =>
                {
                    _dialog?.Dismiss();
                    ColorChanged?.Invoke(this, new ColorChangedEventArgs(color));
                };
                row.AddView(swatch);
            }
            _dialog = new AlertDialog.Builder(_context)
                .SetView(layout)
                .SetNegativeButton(AppStrings.Current.Cancel, (s, e) => { })
                .Create();
            _dialog.Show();
        }
    }
}
