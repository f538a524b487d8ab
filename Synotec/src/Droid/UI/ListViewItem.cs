using Android.Content;
using Android.Widget;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Native row container of a VListItem; its children are placed by the flex frames.
    /// </summary>
    public class ListViewItem : FrameLayout
    {
        public ListViewItem(Context context) : base(context)
        {
        }
    }
}
