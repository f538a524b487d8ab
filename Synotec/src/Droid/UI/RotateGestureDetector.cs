/*
 * Turns two-finger touch events into turns of the line between the first two pointers, handed to a
 * listener through begin, rotate and end calls. The first two-finger event stores the angle and
 * calls OnRotateBegin. Later events set RotationDegreesDelta before calling OnRotate. Losing the
 * second finger, Up or Cancel ends the gesture.
 */
using System;
using Android.Content;
using Android.Views;

namespace Synotec.Droid.UI
{
    /// <summary>
    /// Reports the turn of the line between the first two fingers, in degrees since the last
    /// report (positive = anticlockwise on screen).
    /// </summary>
    public class RotateGestureDetector
    {
        public interface IOnRotateGestureListener
        {
            bool OnRotate(RotateGestureDetector detector);
            bool OnRotateBegin(RotateGestureDetector detector);
            void OnRotateEnd(RotateGestureDetector detector);
        }

        readonly IOnRotateGestureListener _listener;
        float? _lastAngle;

        public RotateGestureDetector(Context context, IOnRotateGestureListener listener)
        {
            _listener = listener;
        }

        public float RotationDegreesDelta { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.PointerCount < 2 || e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                if (_lastAngle != null)
                    _listener.OnRotateEnd(this);
                _lastAngle = null;
                return false;
            }

            // Angle of the line from pointer 1 to pointer 0, from -180 to 180 degrees; screen y
            // points down, so it grows clockwise, which is why the delta subtracts the new angle
            // from the old.
            var angle = (float)(Math.Atan2(e.GetY(0) - e.GetY(1), e.GetX(0) - e.GetX(1)) * 180 / Math.PI);
            if (_lastAngle == null)
            {
                _lastAngle = angle;
                return _listener.OnRotateBegin(this);
            }
            var delta = _lastAngle.Value - angle;
            // Folds the step into -180..180 across the seam: going from 170 to -170 gives a raw
            // delta of 340, reported as -20, a small clockwise turn.
            RotationDegreesDelta = delta > 180 ? delta - 360 : delta < -180 ? delta + 360 : delta;
            // A false return keeps the old angle, so the turn adds up until the listener accepts
            // it.
            if (_listener.OnRotate(this))
                _lastAngle = angle;
            return true;
        }
    }
}
