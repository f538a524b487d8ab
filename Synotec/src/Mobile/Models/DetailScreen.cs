/*
 * Describes a detail screen stored in the Screen collection and table, whose layout lives in a
 * separate JSV file that is read on first use. The layout's controls are then scanned to work out
 * which data-source columns the screen binds to, given the column headers passed in.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using LiteDB;
using ServiceStack.Text;
using System.Collections.Generic;
using System.IO;
using Synotec.Mobile.Utils;
using SQLite;

namespace Synotec.Mobile.Models
{
    [Collection("Screen")]
    [Table("Screen")]
    public class DetailScreen : Screen, IDisplayable
    {
        /// <summary>
        /// Cache for the parsed layout. It stays null until the file is read, so a missing file is
        /// checked again on each access.
        /// </summary>
        private DetailDesign _layout;

        [Ignore, BsonIgnore]
        public DetailDesign Layout
        {
            get
            {
                if (_layout != null)
                {
                    return _layout;
                }
                if (!AppConfig.FileSystem.FileExists(LayoutJsvPath))
                {
                    return null;
                }

                using (var fs = AppConfig.FileSystem.FileOpen(LayoutJsvPath, FileMode.Open))
                using (var sr = new StreamReader(fs))
                {
                    // Deserialises the whole DetailDesign from the JSV text and caches it, so
                    // later reads share this one instance.
                    _layout = TypeSerializer.DeserializeFromReader<DetailDesign>(sr);
                    sr.Close();
                    fs.Close();
                }
                return _layout;
            }
        }

        /// <summary>
        /// Returns null when the screen has no binding source (an empty Guid), but an empty list
        /// when it has one and no layout, so callers can tell the two apart. Otherwise the result
        /// holds column indexes gathered control by control, in layout order.
        /// </summary>
        public List<int> GetDSColumnBinds(List<HeaderConfig> headers)
        {
            if (GetBindingSourceId() == System.Guid.Empty)
            {
                return null;
            }
            var results = new List<int>();
            // Layout can be null when its file is missing, in which case no columns are bound.
            if (Layout == null)
            {
                return results;
            }
            foreach (var ctl in Layout.Controls)
            {
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.TitleLeftBtn0, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.TitleRightBtn0, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.TitleRightBtn1, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.Label, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.RightBtn0, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                // Visibility is a formula, so its columns are found through FormulaUtils rather
                // than ScreenUtils, with the same placeholder type and headers.
                results.AddRangeIfNotExists(FormulaUtils.GetColumnBinds(ctl.Visibility, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                results.AddRangeIfNotExists(ScreenUtils.GetColumnBinds(ctl.DeprecatedInteraction, Synotec.Common.Utils.FormulaPlaceholderType.This, headers));
                
                // Deprecated binding data source binding columns in the detail screen controls
                if (ctl.DeprecatedDSColumnBind != null)
                {
                    // The nullable index is cast only after the null check above.
                    results.AddIfNotExists((int)ctl.DeprecatedDSColumnBind);
                }
            }
            return results;
        }
    }
}
