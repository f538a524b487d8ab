using Android.Content;
using Android.Views;
using Android.Widget;
using Synotec.Droid.Utils;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Small text bubble shown over a button.
    /// </summary>
    public class FendavexBadgeView : TextView
    {
        /// <summary>
        /// Id of the frame that holds a badged button and its badge.
        /// </summary>
        public const int CONTAINERID = 0x00BADCE1;

        public FendavexBadgeView(Context context) : base(context)
        {
            Gravity = GravityFlags.Center;
            SetPadding(4.Dps(), 1.Dps(), 4.Dps(), 1.Dps());
        }
    }
}
