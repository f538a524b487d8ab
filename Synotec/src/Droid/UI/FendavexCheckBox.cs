using Android.Content;
using Android.Widget;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Native check box behind VCheckBox.
    /// </summary>
    public class FendavexCheckBox : CheckBox
    {
        public FendavexCheckBox(Context context) : base(context)
        {
        }
    }
}
