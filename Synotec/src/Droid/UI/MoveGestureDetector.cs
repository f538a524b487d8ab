/*
 * Turns touch events into steps of the focus, the average position of all fingers, and hands them
 * to a listener through begin, move and end calls. The first event of a gesture, or any Down,
 * stores the focus and calls OnMoveBegin. Later events set FocusDelta against the stored focus
 * before calling OnMove. Up or Cancel calls OnMoveEnd, but only once a gesture has begun.
 */
using Android.Content;
using Android.Views;
using PointF = System.Drawing.PointF;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Reports how far the focus (the average of the fingers) moved since the last report.
    /// </summary>
    public class MoveGestureDetector
    {
        public interface IOnMoveGestureListener
        {
            bool OnMove(MoveGestureDetector detector);
            bool OnMoveBegin(MoveGestureDetector detector);
            void OnMoveEnd(MoveGestureDetector detector);
        }

        readonly IOnMoveGestureListener _listener;
        /// <summary>
        /// Focus of the last accepted report; null between gestures, so the next event starts a new
        /// one.
        /// </summary>
        PointF? _lastFocus;

        public MoveGestureDetector(Context context, IOnMoveGestureListener listener)
        {
            _listener = listener;
        }

        public PointF FocusDelta { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                if (_lastFocus != null)
                    _listener.OnMoveEnd(this);
                _lastFocus = null;
                return false;
            }

            float x = 0, y = 0;
            for (int i = 0; i < e.PointerCount; i++)
            {
                x += e.GetX(i);
                y += e.GetY(i);
            }
            var focus = new PointF(x / e.PointerCount, y / e.PointerCount);
            if (_lastFocus == null || e.Action == MotionEventActions.Down)
            {
                _lastFocus = focus;
                return _listener.OnMoveBegin(this);
            }
            FocusDelta = new PointF(focus.X - _lastFocus.Value.X, focus.Y - _lastFocus.Value.Y);
            // A false return keeps the old focus, so the next delta covers all movement since the
            // last accepted step.
            if (_listener.OnMove(this))
                _lastFocus = focus;
            return true;
        }
    }
}
