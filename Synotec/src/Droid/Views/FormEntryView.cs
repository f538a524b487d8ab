using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Synotec.Droid.Widgets;

namespace Synotec.Droid.Views
{
    /// <summary>
    /// The scrolling view of one form page, holding its question widgets in page order.
    /// </summary>
    public class FormEntryView : ScrollView
    {
        public FormEntryView(Context context) : base(context) { }

        public List<IQuestionWidget> Widgets { get; } = new List<IQuestionWidget>();
    }
}
