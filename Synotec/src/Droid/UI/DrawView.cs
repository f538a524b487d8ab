/*
 * A freehand drawing surface that keeps committed ink in an off-screen bitmap sized to the view,
 * with an optional background image centered in it. OnSizeChanged rebuilds that bitmap and its
 * canvas and prefers the progress file over the background file. ClearCanvas and UpdateImage force
 * that rebuild by passing zero as the old size. Single-finger strokes pass through OnTouchEvent
 * into a path that TouchUp paints onto the bitmap. While an annotation bitmap is placed, OnTouch
 * sends gestures to scale, rotate and move detectors instead, and OnDraw shows the annotation
 * floating until CommitAnnotation paints it in; SaveImage writes the bitmap as PNG.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Synotec.Common.Utils;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Utils;
using System;
using System.IO;

namespace Synotec.Droid.UI
{
    public class DrawView : View, View.IOnTouchListener, ScaleGestureDetector.IOnScaleGestureListener, RotateGestureDetector.IOnRotateGestureListener, MoveGestureDetector.IOnMoveGestureListener
    {
        #region Variables/Events -------------------------

        /// <summary>
        /// _captureBitmap holds everything committed so far and _captureCanvas draws into it;
        /// _backgroundBitmap is the loaded, scaled image that OnSizeChanged paints into the capture
        /// bitmap.
        /// </summary>
        Bitmap _captureBitmap, _backgroundBitmap;
        /// <summary>
        /// Each path is kept only when the constructor found the file; OnSizeChanged prefers
        /// _progressFilePath over _backgroundFilePath.
        /// </summary>
        string _backgroundFilePath, _progressFilePath;
        Canvas _captureCanvas;
        /// <summary>
        /// The stroke in progress, drawn live by OnDraw and copied onto the capture canvas only on
        /// touch up.
        /// </summary>
        Android.Graphics.Path _currentPath;
        Paint _paint, _bitmapPaint;

        /// <summary>
        /// The floating annotation and its icon name; while _currentAnno is non-null, touches move
        /// and transform it instead of drawing strokes.
        /// </summary>
        BitmapDrawable _currentAnno;
        Matrix _annoMatrix = new Matrix();
        string _currentAnnoIcon;
        Action<MotionEventActions> _touchAction;
        ScaleGestureDetector _scaleGestureDetector;
        RotateGestureDetector _rotateGestureDetector;
        MoveGestureDetector _moveGestureDetector;
        /// <summary>
        /// _mX and _mY are the last accepted stroke point. The annotation scale factors start at 1
        /// and OnScale clamps them to 0.2 through 25.
        /// </summary>
        float _mX, _mY, _annoScaleXFactor = 1f, _annoScaleYFactor = 1f;
        /// <summary>
        /// Minimum pointer travel on either axis before TouchMove adds another curve segment.
        /// </summary>
        const float TouchTolerance = 4;

        ColorPickerDialog _colorDialog;
        /// <summary>
        /// The axis chosen for the current two-finger gesture in stretch mode. OnTouch resets it to
        /// null on every event, and a null value makes OnScale scale both axes.
        /// </summary>
        StretchTransform? _stretchTransform;

        /// <summary>
        /// Rotation in degrees, and the canvas point where DrawAnnotationOnCanvas places the
        /// annotation.
        /// </summary>
        float _annoRotationDegrees, _annoFocusX, _annoFocusY;

        public event EventHandler DrawUpdate;
        public event EventHandler<ColorChangedEventArgs> StrokeColorChanged;

        /// <summary>
        /// Set by strokes and annotation changes and reset by ClearCanvas, which sets ClearOccurred
        /// instead.
        /// </summary>
        public bool DrawOccurred { get; set; }
        public bool ClearOccurred { get; set; }
        /// <summary>
        /// Maps onto View.Enabled. A disabled view ignores touches, and OnDraw then shows only the
        /// captured bitmap.
        /// </summary>
        public bool IsReadOnly { get { return !Enabled; } set { Enabled = !value; } }
        /// <summary>
        /// Called with the raw action of every touch that OnTouchEvent handles, before the stroke
        /// logic runs.
        /// </summary>
        public Action<MotionEventActions> TouchAction { set { _touchAction = value; } }
        public Bitmap CaptureBitmap => _captureBitmap;

        /// <summary>
        /// When set, two-finger gestures stretch the annotation along one axis and rotation is
        /// ignored.
        /// </summary>
        public bool InStretchMode { get; set; }

        // needed for FindViewById()
        public DrawView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Only paths to existing files are kept. The capture bitmap starts as the decoded
        /// whiteboard resource, and OnSizeChanged replaces it with a view-sized copy once the view
        /// is laid out. The stroke paint defaults to opaque black unless strokeHexColor is given.
        /// </summary>
        public DrawView(Context context, string backgroundFilePath, string progressFilePath = null, string strokeHexColor = null) : base(context)
        {
            _currentPath = new Android.Graphics.Path();
            _bitmapPaint = new Paint(PaintFlags.AntiAlias);

            if (backgroundFilePath.HasValue() &&
                AppConfig.FileSystem.FileExists(backgroundFilePath))
            {
                _backgroundFilePath = backgroundFilePath;
            }

            if (progressFilePath.HasValue() &&
                AppConfig.FileSystem.FileExists(progressFilePath))
            {
                _progressFilePath = progressFilePath;
            }

            _captureBitmap = CreateBlankBitmap();

            _paint = new Paint
            {
                AntiAlias = true,
                Dither = true,
                Color = Android.Graphics.Color.Argb(255, 0, 0, 0)
            };

            if (strokeHexColor.HasValue())
            {
                _paint.Color = strokeHexColor.ToColor();
            }

            _paint.SetStyle(Paint.Style.Stroke);
            _paint.StrokeJoin = Paint.Join.Round;
            _paint.StrokeCap = Paint.Cap.Round;
            // Stroke width in pixels: 10 on tablets, 5 otherwise.
            _paint.StrokeWidth = AppConfig.DeviceInfo.IsTablet ? 10 : 5;

            DrawOccurred = false;

            // The view is its own touch listener, so every touch first passes through OnTouch,
            // which chooses between stroke drawing and annotation gestures.
            SetOnTouchListener(this);

            _scaleGestureDetector = new ScaleGestureDetector(Context, this);
            _rotateGestureDetector = new RotateGestureDetector(Context, this);
            _moveGestureDetector = new MoveGestureDetector(Context, this);
        }

        #endregion

        /// <summary>
        /// Decodes the whiteboard drawable resource. Callers scale or replace the result, so its
        /// own size does not set the canvas size.
        /// </summary>
        private Bitmap CreateBlankBitmap()
        {
            var options = new BitmapFactory.Options { InPurgeable = true, InInputShareable = true };
            return BitmapFactory.DecodeResource(Resources, Resource.Drawable.whiteBoardImage, options);
        }

        void LoadBackground(string filePath, int w, int h)
        {
            // A missing file leaves any earlier _backgroundBitmap in place, and OnSizeChanged then
            // draws that one.
            if (!AppConfig.FileSystem.FileExists(filePath))
            {
                return;
            }

            if (_backgroundBitmap != null)
            {
                _backgroundBitmap.SafeRecycle();
            }

            // resize the background bitmap to the same size as the target bitmap
            // we maintain a constant ratio of image so don't resize it entirely
            // use the greatest width or height to determine the resizing algorithm
            // since the background is drawn in the center of the drawing canvas
            var maxSizeAllowed = Math.Max(w, h);

            _backgroundBitmap = DroidUtils.LoadAndResizeBitmap(filePath, maxSizeAllowed);
        }

        /// <summary>
        /// Applies the colour picked in the dialog to later strokes and passes the same event on to
        /// StrokeColorChanged listeners.
        /// </summary>
        private void HandleColorChanged(object sender, ColorChangedEventArgs args)
        {
            _paint.Color = args.Color;
            StrokeColorChanged(this, args);
        }

        /// <summary>
        /// Starts a fresh path at the touch point; the path lives only in memory until TouchUp.
        /// </summary>
        void TouchStart(float x, float y)
        {
            if (!Enabled)
            {
                return;
            }
            _currentPath.Reset();
            _currentPath.MoveTo(x, y);
            _mX = x;
            _mY = y;
        }

        void TouchMove(float x, float y)
        {
            if (!Enabled)
            {
                return;
            }
            // Points closer than TouchTolerance on both axes are dropped. Each accepted point adds
            // a quadratic curve whose control point is the last point and whose end is the
            // midpoint, which smooths the stroke. For example, starting from (10,10), a touch at
            // (12,13) is skipped, while (16,10) adds a curve with control (10,10) ending at
            // (13,10) and makes (16,10) the new last point.
            var dx = Math.Abs(x - _mX);
            var dy = Math.Abs(y - _mY);

            if (dx >= TouchTolerance || dy >= TouchTolerance)
            {
                _currentPath.QuadTo(_mX, _mY, (x + _mX) / 2, (y + _mY) / 2);
                _mX = x;
                _mY = y;
            }
        }

        void TouchUp()
        {
            if (!Enabled)
            {
                return;
            }
            // The smoothed path ends half a segment short, so a line to the last accepted point
            // closes it. The path is then stamped onto the capture canvas and cleared so OnDraw
            // stops drawing it separately.
            _currentPath.LineTo(_mX, _mY);
            _captureCanvas.DrawPath(_currentPath, _paint);
            _currentPath.Reset();

            DrawOccurred = true;
            ClearOccurred = false;
        }

        /// <summary>
        /// Resets the capture bitmap to blank and drops the floating annotation and the progress
        /// file. With clearBackground false, the background file is kept and OnSizeChanged redraws
        /// it. Nothing happens until the first layout has created the canvas.
        /// </summary>
        public void ClearCanvas(bool clearBackground)
        {
            if (_captureCanvas == null)
            {
                return;
            }

            if (clearBackground)
            {
                _backgroundFilePath = null;
            }

            _currentAnno = null;
            _currentAnnoIcon = null;
            _progressFilePath = null;

            if (_captureBitmap != null)
            {
                _captureBitmap.SafeRecycle();
                _captureBitmap.Dispose();
            }

            _captureBitmap = CreateBlankBitmap();

            // Passing 0 as the old size makes OnSizeChanged see a size change, so it rebuilds the
            // bitmap at the current size.
            OnSizeChanged(_captureCanvas.Width, Height, 0, 0);
            Invalidate();

            DrawOccurred = false;
            ClearOccurred = true;
        }

        /// <summary>
        /// Writes the capture bitmap as a full-quality PNG. With resizeTo, the bitmap is first
        /// scaled and cropped, and that result replaces the capture bitmap and canvas, so later
        /// drawing continues on the smaller image.
        /// </summary>
        public void SaveImage(string filePath, int? resizeTo = null)
        {
            if (_captureBitmap == null)
            {
                return;
            }
            
            if (resizeTo == null)
            {
                using (var os = AppConfig.FileSystem.FileOpen(filePath, FileMode.OpenOrCreate))
                {
                    _captureBitmap.Compress(Bitmap.CompressFormat.Png, 100, os);
                    os.Close();
                }

                return;
            }

            // SetRectToRect with Center fits the source into the target box and keeps the aspect
            // ratio. Matrix entries 0 and 4 are its X and Y scale, which come out equal, and they
            // size the scaled copy.
            System.Drawing.SizeF newDimensions = DroidUtils.ScaleToMaxSizeWithAspect(
                new System.Drawing.SizeF(_captureBitmap.Width, _captureBitmap.Height), resizeTo.Value, maintainAspectRatio: false);

            Matrix matrix = new Matrix();
            RectF src = new RectF(0, 0, _captureBitmap.Width, _captureBitmap.Height);
            RectF dst = new RectF(0, 0, newDimensions.Width, newDimensions.Height);

            matrix.SetRectToRect(src, dst, Matrix.ScaleToFit.Center);
            var values = new float[9];
            matrix.GetValues(values);

            var bitmap = Bitmap.CreateScaledBitmap(_captureBitmap, (int)(_captureBitmap.Width * values[0]), 
                (int)(_captureBitmap.Height * values[4]), filter: true);

            // CreateScaledBitmap can return the same bitmap when no scaling is needed, so the old
            // one is recycled only when a new copy was made.
            if (bitmap != _captureBitmap)
            {
                _captureBitmap.SafeRecycle();
            }

            _captureBitmap = bitmap;
            // When the crop returns null, the method stops without writing a file.
            _captureBitmap = DroidUtils.CropWhiteSpace(_captureBitmap, 8);

            if (_captureBitmap == null)
            {
                return;
            }

            _captureCanvas?.Dispose();
            _captureCanvas = new Canvas(_captureBitmap);

            using (var os = AppConfig.FileSystem.FileOpen(filePath, FileMode.OpenOrCreate))
            {
                _captureBitmap.Compress(Bitmap.CompressFormat.Png, 100, os);
                os.Close();
            }
        }



        /// <summary>
        /// Each call creates a new picker dialog seeded with color, and its choice reaches
        /// HandleColorChanged.
        /// </summary>
        public void PickColor(string title, Android.Graphics.Color color)
        {
            _colorDialog = new ColorPickerDialog(Context, color);
            _colorDialog.ColorChanged += HandleColorChanged;
            _colorDialog.Show();
        }

        /// <summary>
        /// Draws a freehand stroke from Down, Move and Up actions; other actions reach _touchAction
        /// but change nothing. The method returns true even when disabled, so the view keeps
        /// consuming the gesture.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (_currentPath == null || !Enabled)
            {
                return true;
            }

            var x = e.GetX();
            var y = e.GetY();

            if (_touchAction != null)
            {
                _touchAction(e.Action);
            }

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Stops parents such as scrolling containers from taking over the gesture
                    // mid-stroke; the Up case hands control back.
                    Parent.RequestDisallowInterceptTouchEvent(true);
                    TouchStart(x, y);
                    Invalidate();
                    break;
                case MotionEventActions.Move:
                    TouchMove(x, y);
                    Invalidate();
                    break;
                case MotionEventActions.Up:
                    TouchUp();
                    Invalidate();
                    Parent.RequestDisallowInterceptTouchEvent(false);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Clears everything including the old background, then stores the new path and forces a
        /// rebuild so the new image is loaded and centered. Before the first layout, only the path
        /// is stored, and the first OnSizeChanged loads it.
        /// </summary>
        public void UpdateImage(string filePath)
        {
            ClearCanvas(true);
            _backgroundFilePath = filePath;

            if (_captureCanvas == null)
            {
                return;
            }

            OnSizeChanged(_captureCanvas.Width, _captureCanvas.Height, 0, 0);
        }

        /// <summary>
        /// Rebuilds the capture bitmap whenever the size differs from the previous one, which
        /// erases strokes, and redraws the background centered in it.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // height and width are 0 when you sign in multiple times from the menu
            // because resume is not called and the sign pad is left in destroyed state
            w += w == 0 ? 1 : 0;
            h += h == 0 ? 1 : 0;

            if (w != oldw || h != oldh)
            {
                // The whiteboard resource is stretched without filtering to exactly w by h pixels.
                using (var newBitmap = CreateBlankBitmap())
                {
                    _captureBitmap = Bitmap.CreateScaledBitmap(newBitmap, w, h, false);
                }

                if (_captureCanvas != null)
                {
                    _captureCanvas.Dispose();
                }

                _captureCanvas = new Canvas(_captureBitmap);

                // when resizing, redraw the background image
                var resizeFilePath = _backgroundFilePath;
                // A progress image, when present, replaces the background file.
                if (_progressFilePath.HasValue())
                {
                    resizeFilePath = _progressFilePath;
                }

                if (resizeFilePath.HasValue())
                {
                    LoadBackground(resizeFilePath, w, h);

                    if (_backgroundBitmap == null)
                    {
                        return;
                    }

                    int scaledWidth = w;
                    int scaledHeight = h;

                    // A background smaller than the view on both axes keeps its own size.
                    // Otherwise it is fitted to the width, and if that makes it too tall, to the
                    // height, keeping its ratio. For a 1000x800 view, a 2000x1000 image becomes
                    // 1000x500. A 1000x2000 image would first be 1600 tall, so it becomes 400x800
                    // instead.
                    if (_backgroundBitmap.Height < scaledHeight && _backgroundBitmap.Width < scaledWidth)
                    {
                        scaledWidth = _backgroundBitmap.Width;
                        scaledHeight = _backgroundBitmap.Height;
                    }
                    else
                    {
                        scaledHeight = _backgroundBitmap.Height * scaledWidth / _backgroundBitmap.Width;
                        if (scaledHeight > h)
                        {
                            scaledWidth = _backgroundBitmap.Width * h / _backgroundBitmap.Height;
                            scaledHeight = h;
                        }

                        // The unscaled source is disposed once a separate scaled copy replaces
                        // it.
                        var scaledBackgroundBitmap = _backgroundBitmap;
                        _backgroundBitmap = Bitmap.CreateScaledBitmap(scaledBackgroundBitmap, scaledWidth, scaledHeight, false);
                        if (scaledBackgroundBitmap != _backgroundBitmap)
                        {
                            scaledBackgroundBitmap.Dispose();
                        }
                    }

                    // Centers the background; the 1000x500 example above lands at (0,150).
                    int x = (w - scaledWidth) / 2;
                    int y = (h - scaledHeight) / 2;
                    _captureCanvas.DrawBitmap(_backgroundBitmap, x, y, _bitmapPaint);
                }
                else
                {
                    // With no file to load, a previously loaded background is released so it is
                    // not drawn again and the white fill below applies.
                    if (_backgroundBitmap != null)
                    {
                        _backgroundBitmap.SafeRecycle();
                        _backgroundBitmap.Dispose();
                        _backgroundBitmap = null;
                    }
                }

                // fill the background with white if it's not set
                if (_backgroundBitmap == null)
                {
                    _captureCanvas.DrawColor(Android.Graphics.Color.White);
                }
            }
        }

        /// <summary>
        /// Paints the capture bitmap, then, only while enabled, the stroke in progress and the
        /// floating annotation on top, and raises DrawUpdate after each such frame. The annotation
        /// appears on the screen canvas only and leaves the capture bitmap unchanged until
        /// CommitAnnotation.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            if (_captureBitmap == null || _bitmapPaint == null || _currentPath == null)
            {
                return;
            }

            canvas.DrawBitmap(_captureBitmap, 0, 0, _bitmapPaint);

            if (!Enabled)
            {
                return;
            }

            canvas.DrawPath(_currentPath, _paint);

            if (_currentAnno != null)
            {
                DrawAnnotationOnCanvas(canvas);
            }

            DrawUpdate?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Releases the bitmaps, canvas, path and paint. Any exception while releasing is swallowed
        /// so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    _touchAction = null;
                    _currentAnno = null;
                    _currentAnnoIcon = null;

                    _backgroundBitmap?.SafeRecycle();
                    _backgroundBitmap?.Dispose();
                    _backgroundBitmap = null;

                    _captureBitmap?.SafeRecycle();
                    _captureBitmap?.Dispose();
                    _captureBitmap = null;

                    _captureCanvas?.Dispose();
                    _captureCanvas = null;

                    _currentPath?.Dispose();
                    _currentPath = null;

                    _bitmapPaint?.Dispose();
                    _bitmapPaint = null;
                }
                catch { }
            }

            base.Dispose(disposing);
        }

        #region Annotations ------

        /// <summary>
        /// Basically places the annotation on the drawn area so it can be moved around until it's commited to the
        /// drawn area as a bitmap.
        /// </summary>
        public void AddAnnotation(BitmapDrawable annoImage, string annoIcon = null)
        {
            // Replaces any earlier floating annotation and resets its transform: scale 1, no
            // rotation, and placement at 100.Dps() on both axes. Bounds are set to the image's
            // intrinsic size.
            _currentAnno = annoImage;
            _currentAnnoIcon = annoIcon;

            _currentAnno.Bounds = new Android.Graphics.Rect(
                0, 0, _currentAnno.IntrinsicWidth, _currentAnno.IntrinsicHeight);

            _annoMatrix = new Matrix();
            _annoScaleXFactor = _annoScaleYFactor = 1f;
            _annoRotationDegrees = 0;
            _annoFocusY = _annoFocusX = 100.Dps();

            DrawOccurred = true;
            Invalidate();
        }

        /// <summary>
        /// Renders the text in the current stroke colour into a bitmap just large enough for it and
        /// places that bitmap as the annotation; empty text does nothing.
        /// </summary>
        public void AddAnnotationText(string annoText)
        {
            if (!annoText.HasValue())
            {
                return;
            }

            Paint paint = new Paint
            {
                TextSize = AppConfig.DeviceInfo.IsTablet ? 50.Dps() : 30.Dps(),
                Color = _paint.Color,
                TextAlign = Paint.Align.Left
            };

            // Width rounds the measured advance. Ascent is negative, so it is negated and rounded,
            // and the height adds the descent. Drawing at y equal to the ascent puts the baseline
            // there, so the tallest glyphs start at the top edge.
            int imageWidth = (int)(0.5f + paint.MeasureText(annoText));
            float ascent = (int)(-1 * paint.Ascent() + 0.5f);
            int imageHeight = (int)((int)(ascent) + paint.Descent() + 0.5f);

            using (Bitmap imageAsBitmap = Bitmap.CreateBitmap(imageWidth, imageHeight, Bitmap.Config.Argb8888))
            {
                using (Canvas imageCanvas = new Canvas(imageAsBitmap))
                {
                    imageCanvas.DrawText(annoText, 0.0f, ascent, paint);
                    AddAnnotation(new BitmapDrawable(imageAsBitmap));
                }
            }
        }

        /// <summary>
        /// Removes the selected annotation prior to commit to the drawing view
        /// </summary>
        public void RemoveAnnotation()
        {
            if (_currentAnno == null)
            {
                return;
            }

            _currentAnno = null;
            _currentAnnoIcon = null;
            Invalidate();
        }

        /// <summary>
        /// Draws the current annotation on the drawing view. After commit, the annotation is no longer
        /// a separate item.
        /// </summary>
        public void CommitAnnotation()
        {
            // Paints the annotation with its current transform into the capture bitmap, which
            // makes it part of what SaveImage writes. It then drops the annotation so touches draw
            // strokes again.
            if (_currentAnno == null)
            {
                return;
            }
            DrawAnnotationOnCanvas(_captureCanvas);
            _currentAnno = null;
            _currentAnnoIcon = null;
        }

        /// <summary>
        /// Takes the rotation modulo 180 by magnitude: -100 gives 100 and returns true, while 200
        /// gives 20 and returns false.
        /// </summary>
        bool IsRotatedBetween45and135()
        {
            var normalizedAngle = Math.Abs(_annoRotationDegrees % 180);
            return normalizedAngle > 45 && normalizedAngle < 135;
        }

        public bool OnScale(ScaleGestureDetector detector)
        {
            // When the annotation is turned roughly a quarter turn, a horizontal finger stretch
            // runs along its own height, so the axis is swapped before scaling.
            if (_stretchTransform.HasValue && _stretchTransform != StretchTransform.Diagonal && IsRotatedBetween45and135())
            {
                _stretchTransform = _stretchTransform == StretchTransform.Horizontal ? StretchTransform.Vertical : StretchTransform.Horizontal;
            }

            if (_stretchTransform == StretchTransform.Horizontal)
            {
                _annoScaleXFactor *= detector.ScaleFactor;
            }
            else if(_stretchTransform == StretchTransform.Vertical)
            {
                _annoScaleYFactor *= detector.ScaleFactor;
            }
            else
            {
                _annoScaleXFactor *= detector.ScaleFactor;
                _annoScaleYFactor *= detector.ScaleFactor;
            }

            // Each factor is kept between 0.2 and 25 times the original size.
            _annoScaleXFactor = Math.Max(0.2f, Math.Min(_annoScaleXFactor, 25.0f));
            _annoScaleYFactor = Math.Max(0.2f, Math.Min(_annoScaleYFactor, 25.0f));

            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
        }

        /// <summary>
        /// Ignored in stretch mode, so a stretch gesture does not also turn the annotation.
        /// </summary>
        public bool OnRotate(RotateGestureDetector detector)
        {
            if (!InStretchMode)
            {
                _annoRotationDegrees -= detector.RotationDegreesDelta;
            }
            return true;
        }

        public bool OnRotateBegin(RotateGestureDetector detector)
        {
            return true;
        }

        public void OnRotateEnd(RotateGestureDetector detector)
        {
        }

        /// <summary>
        /// Moves the annotation's placement point by the pointer focus shift. This runs for
        /// single-finger and multi-finger gestures alike.
        /// </summary>
        public bool OnMove(MoveGestureDetector detector)
        {
            _annoFocusX += detector.FocusDelta.X;
            _annoFocusY += detector.FocusDelta.Y;
            return true;
        }

        public bool OnMoveBegin(MoveGestureDetector detector)
        {
            return true;
        }

        public void OnMoveEnd(MoveGestureDetector detector)
        {
        }

        /// <summary>
        /// Routes every touch. A disabled view swallows it; with no annotation, the touch falls
        /// through to stroke drawing; otherwise it feeds the gesture detectors and triggers a
        /// redraw.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (!Enabled)
            {
                return true;
            }

            if(_currentAnno == null)
            {
                OnTouchEvent(e);
                return true;
            }

            _stretchTransform = null;
            // Scale and rotate detectors only see events with two or more pointers. In stretch
            // mode, the positions of the first two pointers decide the stretch axis for this
            // event.
            if (e.PointerCount >= 2)
            {
                if (InStretchMode)
                {
                    var firstFingerIndex = e.FindPointerIndex(e.GetPointerId(0));
                    var secondFingerIndex = e.FindPointerIndex(e.GetPointerId(1));
                    float x0 = e.GetX(firstFingerIndex);
                    float y0 = e.GetY(firstFingerIndex);
                    float x1 = e.GetX(secondFingerIndex);
                    float y1 = e.GetY(secondFingerIndex);

                    _stretchTransform = AppUtils.GetStretchTransform(x0, x1, y0, y1);
                }

                _scaleGestureDetector.OnTouchEvent(e);
                _rotateGestureDetector.OnTouchEvent(e);
            }

            _moveGestureDetector.OnTouchEvent(e);
            DrawOccurred = true;
            Invalidate();

            return true;
        }
        /// <summary>
        /// Builds the annotation transform from scratch on each call: scale about the image's
        /// center, rotate about the scaled half-size point, then translate so that point lands on
        /// the focus.
        /// </summary>
        void DrawAnnotationOnCanvas(Canvas canvas)
        {
            if (_currentAnno?.Bitmap == null)
            {
                return;
            }

            float pivotX = _currentAnno.IntrinsicWidth / 2.0f;
            float pivotY = _currentAnno.IntrinsicHeight / 2.0f;

            float scaledPivotX = _currentAnno.IntrinsicWidth * _annoScaleXFactor / 2.0f;
            float scaledPivotY = _currentAnno.IntrinsicHeight * _annoScaleYFactor / 2.0f;

            // reinitialize the matrix because when we update the annotation by pressing
            // the update (disk) button, the same matrix will be reused and we don't want
            // it to be transformed again as it's already transformed as it's drawn on the view.
            _annoMatrix.Reset();

            _annoMatrix.PostScale(_annoScaleXFactor, _annoScaleYFactor, pivotX, pivotY);
            _annoMatrix.PostRotate(_annoRotationDegrees, scaledPivotX, scaledPivotY);
            _annoMatrix.PostTranslate(_annoFocusX - scaledPivotX, _annoFocusY - scaledPivotY);

            using (Bitmap bitmap = _currentAnno.Bitmap)
            {
                using (Paint paint = new Paint(PaintFlags.AntiAlias))
                {
                    using (PorterDuffColorFilter pdColor = new PorterDuffColorFilter(_paint.Color, PorterDuff.Mode.SrcAtop))
                    {
                        // The image is tinted in the stroke colour with SrcAtop, which keeps its
                        // transparency. A custom provider icon is tinted only when the colour has
                        // a channel above 10, so near-black leaves such icons in their own
                        // colours.
                        bool isCustomProviderIcon = AppUtils.IsCustomProviderIcon(AppConfig.Provider, _currentAnnoIcon);

                        if (!isCustomProviderIcon || (isCustomProviderIcon && (_paint.Color.R > 10 || _paint.Color.B > 10 || _paint.Color.G > 10)))
                        {
                            paint.SetColorFilter(pdColor);
                        }
                        canvas.DrawBitmap(bitmap, _annoMatrix, paint);
                    }
                }
            }
        }
        #endregion
    }
}
