/*
 * Adds to Screen a listing layout loaded lazily from its JSV file, plus a method that gathers the
 * data-source column indices the layout's controls refer to. For each control, the title buttons,
 * direct bindings, grouping, ordering and interaction all contribute. Each index is kept once, in
 * the order it is first met.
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
    public class ListingScreen : Screen
    {
        private ListingDesign _layout;

        [Ignore, BsonIgnore]
        public ListingDesign Layout
        {
            get
            {
                if (_layout != null)
                {
                    return _layout;
                }

                // A missing file returns null without caching, so a later read retries. After a
                // successful load, the cached layout is reused.
                if (!AppConfig.FileSystem.FileExists(LayoutJsvPath))
                {
                    return null;
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(LayoutJsvPath, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _layout = TypeSerializer.DeserializeFromReader<ListingDesign>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }

                return _layout;
            }
        }


        public List<int> GetDSColumnBinds(List<HeaderConfig> headers)
        {
            // Null means the screen has no binding source at all. An empty list, returned below,
            // means a source exists but there is no layout, so callers can tell the two cases
            // apart.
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
                // Button and interaction columns come from ScreenUtils.GetColumnBinds with the
                // This placeholder and the given headers. The IfNotExists adds keep the list free
                // of repeats; for example, two controls both binding their title to column 3 leave
                // a single 3.
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.TitleLeftBtn0, FormulaPlaceholderType.This, headers));
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.TitleRightBtn0, FormulaPlaceholderType.This, headers));
                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.TitleRightBtn1, FormulaPlaceholderType.This, headers));
                if (ctrl.DSTitleBind != null) columnBinds.AddIfNotExists(ctrl.DSTitleBind.Value);
                if (ctrl.DSTitleRightBind != null) columnBinds.AddIfNotExists(ctrl.DSTitleRightBind.Value);
                if (ctrl.DSSubtitleBind != null) columnBinds.AddIfNotExists(ctrl.DSSubtitleBind.Value);
                if (ctrl.DSSubtitleRightBind != null) columnBinds.AddIfNotExists(ctrl.DSSubtitleRightBind.Value);
                if (ctrl.DSThumbnailBind != null) columnBinds.AddIfNotExists(ctrl.DSThumbnailBind.Value);
                // A group binding's Header takes precedence over the group-by value, so only one
                // of the two is added for a control.
                if (ctrl.DSGroupBind != null)
                {
                    columnBinds.AddIfNotExists(ctrl.DSGroupBind.Header);
                }
                else if (ctrl.DSGroupByBind != null)
                {
                    columnBinds.AddIfNotExists(ctrl.DSGroupByBind.Value);
                }

                if (ctrl.DSOrderBind != null)
                {
                    columnBinds.AddIfNotExists(ctrl.DSOrderBind.Header);
                }

                columnBinds.AddRangeIfNotExists(
                    ScreenUtils.GetColumnBinds(ctrl.Interaction, FormulaPlaceholderType.This, headers));
            }
            return columnBinds;
        }

    }
}
