/*
 * Adds to Screen a map layout read lazily from its JSV file, plus a method listing the data-source
 * columns its controls use. Those columns come from the title buttons, the title, subtitle,
 * coordinate and pin-color bindings, and the interaction. Indices are gathered across all controls
 * with repeats dropped, keeping first-seen order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Utils;
using LiteDB;
using ServiceStack;
using ServiceStack.Text;
using SQLite;

namespace Synotec.Mobile.Models
{
    [Table("Screen")]
    [Collection("Screen")]
    public class MappingScreen : Screen
    {
        private MappingDesign _layout;

        [Ignore, BsonIgnore]
        public MappingDesign Layout
        {
            get
            {
                if (_layout != null)
                {
                    return _layout;
                }

                // A missing file returns null and caches nothing, so the next access checks again.
                if (!AppConfig.FileSystem.FileExists(LayoutJsvPath))
                {
                    return null;
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(LayoutJsvPath, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _layout = TypeSerializer.DeserializeFromReader<MappingDesign>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }

                return _layout;
            }
        }
        public List<int> GetDSColumnBinds(List<HeaderConfig> headers)
        {
            // Returns null when there is no binding source and an empty list when the layout is
            // missing, the same split as the listing screen's method.
            if (GetBindingSourceId() == Guid.Empty)
            {
                return null;
            }

            var columnBinds = new List<int>();
            if (Layout == null)
            {
                return columnBinds;
            }
            foreach (var ctrl in Layout.Controls)
            {
                columnBinds.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctrl.TitleLeftBtn0, FormulaPlaceholderType.This,
                    headers));
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.TitleRightBtn0, FormulaPlaceholderType.This, headers));
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.TitleRightBtn1, FormulaPlaceholderType.This, headers));
                // Each nullable binding adds its value only when set. For example, with buttons
                // and interaction adding nothing, title 0 and coordinate 2 on one control plus
                // title 0 on another yield [0, 2].
                if (ctrl.TitleBind != null) columnBinds.AddIfNotExists(ctrl.TitleBind.Value);
                if (ctrl.SubtitleBind != null) columnBinds.AddIfNotExists(ctrl.SubtitleBind.Value);
                if (ctrl.CoordBind != null) columnBinds.AddIfNotExists(ctrl.CoordBind.Value);
                if (ctrl.PinColorBind != null) columnBinds.AddIfNotExists(ctrl.PinColorBind.Value);
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.Interaction, FormulaPlaceholderType.This, headers));
            }
            return columnBinds;
        }

    }
}
