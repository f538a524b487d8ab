/*
 * Adds to Screen an icon-board layout that is deserialized from the screen's layout JSV file on
 * first access and then cached for the instance's lifetime. The layout is kept out of the database
 * table and collection.
 */
using System.IO;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Utils;
using LiteDB;
using ServiceStack;
using ServiceStack.Text;
using SQLite;

namespace Synotec.Mobile.Models
{
    [Table("Screen")]
    [Collection("Screen")]
    public class IconBoardScreen : Screen
    {
        private IconBoardDesign _layout;

        [Ignore, BsonIgnore]
        public IconBoardDesign Layout
        {
            get
            {
                if (_layout != null)
                {
                    return _layout;
                }

                // A missing file gives null and caches nothing, so the next access checks the disk
                // again.
                if (!AppConfig.FileSystem.FileExists(LayoutJsvPath))
                {
                    return null;
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(LayoutJsvPath, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _layout = TypeSerializer.DeserializeFromReader<IconBoardDesign>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }

                return _layout;
            }
        }
    }
}
