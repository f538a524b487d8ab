using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using System;
using System.Collections.Generic;

namespace Synotec.Mobile.Abstraction
{
    /// <summary>
    /// Runs one GPS capture at a time. Positions are kept during a warm-up period, then the most
    /// accurate one is kept. The callback fires when accuracy is met, when no updates arrive for
    /// UPDATEWAITSECS, or on the overall timeout.
    /// </summary>
    public abstract class GeoBase
    {
        protected System.Action<GeoPosition> _capturedCallback = null;
        public const int WARMUPSECS = 3;

        /// <summary>
        /// This is an instance field, not a constant. Fast acquisition lowers it to WARMUPSECS, and
        /// nothing shown raises it back, so later captures keep the shorter wait.
        /// </summary>
        public int UPDATEWAITSECS = 5;

        public GeoPosition LastPosition { get; set; }
        public bool IsCapturing { get; set; }
        public bool FastAcquisition { get; set; }
        public bool IsHeading { get; set; }
        public bool UpdateBusyWithProgress { get; set; }
        public int DesiredAccuracy { get; set; }
        public DateTime StartTime { get; set; }

        private System.Timers.Timer _timeoutTimer;
        private System.Timers.Timer _updateWaitTimer;

        public void CaptureLocation(Action<GeoPosition> callback, int timeoutSecs = 30, int accuracyInMetres = 5,
            bool includeHeading = false, bool updateBusyWithProgress = false, bool fastAcquisition = false)
        {
            // Finishes any capture in progress, delivering its last position to its own callback,
            // before this one takes over.
            this.RaiseLocationCapturedAndStop();
            var waitms = 1000;
            // Waits up to 1 s, in 50 ms steps, for the previous capture to clear IsCapturing.
            while (IsCapturing && waitms > 0)
            {
                waitms -= 50;
                System.Threading.Thread.Sleep(50);
            }

            if (fastAcquisition)
            {
                this.UPDATEWAITSECS = WARMUPSECS; // Wait less time when using fast update
            }
            this._capturedCallback = callback;
            this.FastAcquisition = fastAcquisition;
            this.LastPosition = null;
            this.IsCapturing = true;
            this.IsHeading = includeHeading;
            this.UpdateBusyWithProgress = updateBusyWithProgress;
            this.DesiredAccuracy = accuracyInMetres;
            this.StartTime = CoreTime.Now;

            try
            {
                if (this.UpdateBusyWithProgress)
                {
                    AppConfig.DeviceInfo.TryUpdateBusyMessage("\n\n" + AppStrings.Current.GPSSearching);
                }

                this.StopListening(); // Clear any previous position requests so that we get a fresh one

                // Set a timeout timer to prevent infinite waiting in case the update didnt return in a gnuine deadlock for example due to
                // GPS not being available
                this._timeoutTimer = new System.Timers.Timer(timeoutSecs * 1000);
                this._timeoutTimer.Elapsed += TimeoutTimer_Elapsed;
                this._timeoutTimer.Start();
                
                // Set again just before listening starts, in case a position callback during the
                // steps above already read it.
                this.DesiredAccuracy = accuracyInMetres;
                this.StartListening();

            }
            catch (Exception ex)
            {
                this.LastPosition = null;
                // Something when wrong acquiring the position, directly return the calling function to 
                // prevent UI locking up (by waiting)
                AppConfig.Logger.Debug("GPS not available: " + ex.Message, "CaptureLocation");
                this.RaiseLocationCapturedAndStop();
            }
        }

        public void OnLocationChanged(GeoPosition position)
        {
            if (!this.IsCapturing)
            {
                this.StopListening();
                return;
            }
            
            // Any update within WARMUPSECS (3 s) of the start replaces the last position, even if
            // it is less accurate.
            var isWarmingUp = CoreTime.Now < this.StartTime.AddSeconds(WARMUPSECS);
            // Checks for better accuracy, but during WarmUpSecs period always get new position
            if(this.LastPosition == null || this.LastPosition.Accuracy > position.Accuracy || isWarmingUp)
            {
                this.SetLastPosition(position);
            }

            // This timer is created on the first update only. Each later update restarts it, so it
            // fires only after UPDATEWAITSECS pass with no new position.
            if (this._updateWaitTimer == null)
            {
                this._updateWaitTimer = new System.Timers.Timer(this.UPDATEWAITSECS * 1000);
                _updateWaitTimer.Elapsed += TimeoutTimer_Elapsed;
                _updateWaitTimer.Start();
            }
            else // Otherwise restart timer for it to wait longer til next update before capturing current info
            {
                this._updateWaitTimer?.Stop(); // Stop the result timer so it dont capture until this update has ended
                this._updateWaitTimer?.Start();
            }

            // Check accuracy against requested
            // Don't resolve location any sooner than the warm-up period (WARMUPSECS) since after that the accuracy is better as we
            // have more updated results from the improving gps locating
            if (isWarmingUp)
            {
                return;
            }
            // With heading requested, completion comes from OnHeadingChanged or from a timer,
            // never from here.
            if (this.LastPosition.Accuracy > this.DesiredAccuracy || this.IsHeading)
            {
                return; // Dont resolve position until desired accuracy reached if collecting heading
            }
            this.RaiseLocationCapturedAndStop();
        }

        public void OnHeadingChanged(double headingTN)
        {
            if (!this.IsCapturing)
            {
                this.StopListening();
                return;
            }
            if(this.LastPosition == null)
            {
                return; // Wait for position update before applying heading
            }

            // The heading is written onto the stored position object, so a later position update
            // keeps it.
            this.LastPosition.Heading = headingTN;

            // Don't resolve location any sooner than the warm-up period (WARMUPSECS) since after that the accuracy is better as we
            // have more updated results from the improving gps locating
            if(CoreTime.Now < this.StartTime.AddSeconds(WARMUPSECS))
            {
                return;
            }
            // Only resolve location when the better accuracy reached
            if (this.LastPosition.Accuracy > this.DesiredAccuracy)
            {
                return;
            }
            this.RaiseLocationCapturedAndStop();
        }

        public void SetLastPosition(GeoPosition p0)
        {
            if(this.LastPosition == null)
            {
                this.LastPosition = new GeoPosition();
            }
            this.LastPosition.Latitude = p0.Latitude;
            this.LastPosition.Longitude = p0.Longitude;
            this.LastPosition.Accuracy = this.SetAccuracy(p0.Accuracy);
            this.LastPosition.Altitude = p0.Altitude;
            this.LastPosition.Timestamp = CoreTime.UtcNow;

            // Update the busy dialog with current info as it updates
            if (this.UpdateBusyWithProgress)
            {
                // Create a truncated object for displaying in the message
                var p1 = new GeoPosition()
                {
                    Latitude = p0.Latitude,
                    Longitude = p0.Longitude,
                    Accuracy = this.SetAccuracy(p0.Accuracy),
                };
                AppConfig.DeviceInfo.TryUpdateBusyMessage("\n\n" + p1.GetDisplayText(false, AppConfig.Provider.MeasurementType, false));
            }
        }

        /// <summary>
        /// For example, 12.6 m becomes 13, while 3.14159 m becomes 3.1416.
        /// </summary>
        private double SetAccuracy(double accuracy)
        {
            // Note this should correlate with geoPos.FormatAccuracyPrecision
            if (accuracy >= 5)
            {
                return Math.Round(accuracy);
            }
            else
            {
                return Math.Round(accuracy, 4);
            }
        }

        private void TimeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.RaiseLocationCapturedAndStop();
        }

        public virtual void StopListening()
        {
            if (this._updateWaitTimer != null)
            {
                this._updateWaitTimer.Stop();
                this._updateWaitTimer.Elapsed -= this.TimeoutTimer_Elapsed;
                this._updateWaitTimer = null;
            }
            if (this._timeoutTimer != null)
            {
                this._timeoutTimer.Stop();
                this._timeoutTimer.Elapsed -= this.TimeoutTimer_Elapsed;
                this._timeoutTimer = null;
            }
        }

        abstract protected void StartListening();

        /// <summary>
        /// The capture is recorded even when no position was obtained (LastPosition null). The
        /// callback is queued on the current view's input worker, not run on the timer or GPS
        /// thread, and any exception it throws is swallowed.
        /// </summary>
        public void RaiseLocationCapturedAndStop()
        {
            // Record this activity
            AppConfig.Recorder?.RecordGeoCapture(new GeoCaptureInfo(this.LastPosition));

            try
            {
                StopListening();

                if (_capturedCallback != null)
                {
                    // Copied to locals so the queued callback is not affected by the fields being
                    // cleared below or by a new capture.
                    var localLastPosition = this.LastPosition;
                    var localCallback = this._capturedCallback;
                    AppConfig.Navigation?.CurrentVView?.InputWorker?.Schedule(() =>
                    {
                        try
                        {
                            localCallback?.Invoke(localLastPosition);
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }, false);
                }
            }
            catch
            {
                // Do nopthing
            }

            // Cleared even if scheduling failed, so the callback can never fire twice for one
            // capture.
            _capturedCallback = null;

            this.IsCapturing = false;
            this.IsHeading = false;
        }

        public virtual void OnAppExit()
        {
            this.RaiseLocationCapturedAndStop();
        }

        /// <summary>
        /// Blocks the calling thread for up to 10 s while showing a busy indicator. The tag lets
        /// this code clear only its own busy state.
        /// </summary>
        public void WaitForCapture()
        {
            if (!this.IsCapturing)
            {
                return;
            }

            const int DESIREDTIMEOUTSECS = 10;
            const int interval = 100;
            const int GPS_CAPTURE_BUSY_TAG = 9876;

            var currentPresenter = AppConfig.Navigation.CurrentPresenter;
            try
            {
                if (currentPresenter != null)
                {
                    currentPresenter.SetBusy(true, AppStrings.Current.CapturingGPS, false, false, GPS_CAPTURE_BUSY_TAG);
                }

                var waitms = DESIREDTIMEOUTSECS * 1000;
                while (IsCapturing && waitms > 0)
                {
                    waitms -= interval;
                    System.Threading.Thread.Sleep(interval);
                }
            }
            finally
            {
                // Looked up again because the current presenter may have changed during the wait.
                currentPresenter = AppConfig.Navigation.CurrentPresenter;
                if (currentPresenter != null)
                {
                    currentPresenter.SetBusy(false, null, false, false, GPS_CAPTURE_BUSY_TAG);
                }
            }
        }

        abstract public GeoPosition GetGpsDataFromImage(string filePath);

        abstract public void Geocode(IContext context, string addressText, Action<List<GeoPosition>> callback);

        abstract public void ReverseGeocode(IContext context, GeoPosition pos, Action<GeoAddress> callback);

        abstract public bool HasMaps { get; }
        abstract public bool HasGPS { get; }
    }
}
