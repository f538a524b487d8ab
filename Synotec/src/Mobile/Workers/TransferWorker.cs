/*
 * Drives the app's sync queue: scheduled Transfer records are read from local storage, run against
 * the web service, and their results are written back into local models. CheckForUpdates schedules
 * the standard searches and data-source checks and then calls Start, which claims the run under
 * StartLock and hands the work to a thread-pool thread. That thread first drains the PriorityTypes
 * queues in order, then runs three parallel workers over the remaining transfers chosen by the
 * minimum priority. RunTransfer sends each record to its download, upload or search handler by
 * type, and failures go through HandleTransferError, which retries, deletes or throws
 * QuitTransfersException to end the whole run. Complete cleans up, reports the outcome and
 * releases the deferred callback kept by HandleCompleteCallback, while Stop cancels through the
 * shared CancelSource and can queue restarts that run once the stopped run finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Synotec.Common;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Presenters;
using Synotec.Mobile.Utils;
using Newtonsoft.Json;
using ServiceStack;
using ServiceStack.ServiceClient.Web;
using ServiceStack.Text;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Synotec.Common.TaskStatus;

namespace Synotec.Mobile.Workers
{
    public static class TransferWorker
    {
        /// <summary>
        /// Guards _completedCallback, which holds at most one parked callback;
        /// HandleCompleteCallback swaps it and Complete may drop it.
        /// </summary>
        private static object CompleteCallbackLock = new object();
	    private static Action _completedCallback = null;
        /// <summary>
        /// Guards the run flag, _stopRequested, _startAfterStop and CancelSource, which are touched
        /// both by callers of Start and Stop and by the worker thread.
        /// </summary>
        private static readonly object StartLock = new object();
        /// <summary>
        /// Set by Stop and cleared only when a new run claims the run flag; it is volatile because
        /// the worker thread reads it outside the lock when it calls Complete.
        /// </summary>
        private static volatile bool _stopRequested = false;
        /// <summary>
        /// Chain of Start calls made while a stopped run is still winding down; the worker's
        /// finally block takes it and invokes it once, after Complete.
        /// </summary>
        private static Action _startAfterStop = null;
        /// <summary>
        /// Minimum priority for the parallel phase; the worker tasks read it, so it is set before
        /// the thread-pool item is queued.
        /// </summary>
        private static int _minPriority = 0;
        /// <summary>
        /// Count of downloaded tasks for which Task.FromDownload returned true during this run;
        /// Complete shows it when there is no failure and no user notice.
        /// </summary>
        private static int _newTaskCount = 0;
        /// <summary>
        /// Notice text and optional link from the latest user-content response; both are cleared at
        /// each start, and Complete shows the notice ahead of the task count.
        /// </summary>
        private static string _userNotice = null;
        private static string _userNoticeUrl = null;

        /// <summary>
        /// Number of worker tasks used in the non-priority phase of a run.
        /// </summary>
        private const int MaxParallel = 3;

        /// <summary>
        /// Provider ids for which UserContent and ProcessUserContentResponse apply their testing
        /// behaviour to screens.
        /// </summary>
        private const int TestingProviderMasterId = 43304;
        private const int TestingProviderId = 46849;
        /// <summary>
        /// Providers whose file uploads get extra step-by-step entries written through
        /// Logger.Error.
        /// </summary>
        private static readonly int[] UploadLogProviderIds = { 56227, 58590 };

        /// <summary>
        /// Transfer types run on the worker thread one type at a time, in this order, before any
        /// parallel work starts; each type is drained to empty before the next one is read.
        /// </summary>
        private static readonly List<TransferType> PriorityTypes = new List<TransferType>
        {
            TransferType.FormEntry,
            TransferType.UserContentSearch,
            TransferType.TaskUpdate,
            TransferType.UserTaskSearch,
            TransferType.DataSources //allow to stop downloading once all priority data has been downloaded
        };

		/// <summary>
		/// Direct file endpoint that GetDirectFilesUrl appends to the transfer's base URL: {0}
		/// transfer type, {1} file name, {2} access key, {3} provider id, {4} entity id.
		/// </summary>
		private const string _fileUrl = "files/{0}?filename={1}&accesskey={2}&providerid={3}&id={4}";

        public static string ErrorMessage { get; set; }
        /// <summary>
        /// Created by the worker thread for each run and read by Stop; all access outside Complete
        /// goes through StartLock.
        /// </summary>
        private static CancellationTokenSource CancelSource { get; set; }
        /// <summary>
        /// True from the moment Start claims a run until Complete's finally block clears it, even
        /// when Complete itself fails.
        /// </summary>
        public static bool IsRunning { get; private set; }
        /// <summary>
        /// Set by HandleTransferError when any transfer of the current run fails; reset at each
        /// start.
        /// </summary>
        public static bool TransfersFailed { get; private set; }
        public static bool IsSilent { get; set; }

        /// <summary>
        /// When set, Start only parks the callback, and Stop on an idle worker completes at once
        /// with the callback dropped.
        /// </summary>
        public static bool IsDisabled { get; set; }

        /// <summary>
        /// Schedules the standard sync work and starts a run. With isForce the work is still
        /// scheduled while a run is active, so that run can pick up the new records; without it, an
        /// active run ends the call early. Any exception is logged and swallowed.
        /// </summary>
        public static void CheckForUpdates(Action callback = null, bool isForce = false, bool isSilent = false)
        {
            // When a user is loaded and UserIdSecure has a value, nothing is scheduled and the
            // callback is only parked for the next completion.
            if (AppConfig.User != null && AppConfig.User.UserIdSecure.HasValue()) {
                if (callback != null) HandleCompleteCallback(callback);
                return;
            }

            // The background upload and download services are started before the run check, so
            // chunked transfers resume even when no new run starts.
            AppConfig.UploadService.Run();
            AppConfig.DownloadService.Run();

            // Parking through HandleCompleteCallback first runs any callback already waiting, then
            // keeps this one until the active run completes.
            if (IsRunning && !isForce)
            {
                if (callback != null) HandleCompleteCallback(callback);
                return;
            }

            try
            {
                //No point waiting for these to complete or monitoring status
                WebServiceCaller.SendEventLogsAsync();

                //Both these do a DELETE and then an INSERT OR REPLACE - lon running queries - put them in the background
                TransferScheduler.UserTaskSearch(10);
                // Both searches are queued at priority 10, which HandleTransferError deletes
                // instead of retrying; a failed search that is not a connection failure is
                // therefore dropped and is scheduled again by the next call here.
                TransferScheduler.UserContentSearch(10);

                TransferScheduler.AllDataSourceUpdates();

                if (!isSilent) AppConfig.DeviceInfo.ShowNotification(AppStrings.Current.AppName, AppStrings.Current.Synchronising, false, null, 5);

                // Forced call during an active run: the work has been scheduled for that run, so
                // only the callback is parked.
                if (IsRunning && isForce)
                {
                    if (callback != null) HandleCompleteCallback(callback);
                    return;
                }

                // Minimum priority 0 also makes Start reset in-progress and errored transfers to
                // pending.
                Start(callback, 0, isSilent);
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("TransferWorker.CheckForUpdates", ex);
            }
        }

        public static void StartSilent()
        {
            Start(null, 0, true);
        }

        /// <summary>
        /// Claims the run under StartLock, resets per-run state and queues the worker on the thread
        /// pool; it returns before any transfer runs. The callback is parked and released when this
        /// run completes, unless the run is stopped.
        /// </summary>
        public static void Start(Action callBack, int minPriority, bool isSilent = false)
        {
            // Silent mode is ignored while a recorder is present.
            if (AppConfig.Recorder != null) isSilent = false;

            lock (StartLock)
            {
                // A call made while a run is active, or while the worker is disabled, starts no
                // work; the callback is parked instead.
                if (IsRunning || IsDisabled)
                { 
                    // A run that is being stopped is started again for this caller once it ends.
                    if (IsRunning && _stopRequested)
                    {
                        var earlier = _startAfterStop;
                        // Each call made during a stop wraps the chain built so far, so queued
                        // calls replay in the order they were made. Example: calls A then B give
                        // B-wrapper around A-wrapper; invoking it runs A's Start first, which
                        // claims the new run, and B's Start then finds a run with no stop pending
                        // and only parks its callback.
                        _startAfterStop = () => { earlier?.Invoke(); Start(callBack, minPriority, isSilent); };
                        return;
                    }
                    if (callBack != null) HandleCompleteCallback(callBack);
                    return;
                }
                IsRunning = true;
                // Clearing the flag here means a Stop aimed at an earlier run cannot cancel this
                // one.
                _stopRequested = false;
            }
            IsSilent = isSilent;
			_minPriority = minPriority;
            _newTaskCount = 0;
            _userNoticeUrl = null;
            _userNotice = null;

            AppConfig.Logger.Debug("Min Priority: " + _minPriority.ToString(), "Start");

	        // Any callback left from before runs now; this one waits for this run's Complete.
	        if (callBack != null) HandleCompleteCallback(callBack);

            //Reset failed tx's back to in-progress only at start (i.e. not when priority is form entry/usercontent)
            if (minPriority < 10)
            {
                // Example: CheckForUpdates passes 0, so records left in progress by an interrupted
                // run, or failed earlier, are queued again; a start with 10 leaves them as they
                // are.
                Transfer.ResetInProgressToPending();
                Transfer.ResetErrorsToPending();
            }

            IsRunning = true;

            TransfersFailed = false;

            ThreadPool.QueueUserWorkItem(p =>
            {
                // Stays empty on success and becomes null on cancellation or text on failure;
                // Complete only checks whether it has a value.
                string failureMsg = string.Empty;
                // Copied into LastConnectionOk in the finally block; it stays true unless a
                // QuitTransfersException with IsConnectionFailure set is caught directly below.
                var wasConnectionFailure = true;
                try
                {
                    CancellationToken cancelToken;
                    lock (StartLock)
                    {
                        // The source is created here under the lock so Stop can see it; if Stop
                        // ran after the run was claimed but before this point, the flag makes the
                        // new source start cancelled and the first loop check throws.
                        CancelSource = new CancellationTokenSource();
                        if (_stopRequested) CancelSource.Cancel();
                        cancelToken = CancelSource.Token;
                    }

                    // The priority phase runs on this thread, so its exceptions reach the handlers
                    // below directly rather than wrapped in an AggregateException.
                    foreach (var transferType in PriorityTypes)
                    {
                        var transfer = Transfer.GetNextForProcessing(transferType);
                        while (transfer != null)
                        {
                            cancelToken.ThrowIfCancellationRequested();
                            // When the app config reports empty, the worker returns without an
                            // error; the finally block still completes the run.
                            if (AppConfig.IsEmpty) return;
                            // RunTransfer handles ordinary failures itself and only lets
                            // QuitTransfersException escape, which ends the whole run.
                            RunTransfer(transfer);
                            transfer = Transfer.GetNextForProcessing(transferType);
                        }
                    }

                    // Parallel phase: each task fetches its own next record, so the three tasks
                    // share one queue until it is empty.
                    Task[] tasks = new Task[MaxParallel];
                    for (var c = 0; c < MaxParallel; c++)
                    {
                        tasks[c] = Task.Factory.StartNew(() =>
                        {
                            // A task ends when no record is left for the minimum priority;
                            // cancellation and QuitTransfersException from any task surface from
                            // WaitAll as an AggregateException.
                            var transfer = Transfer.GetNextForProcessing(_minPriority);
                            while (transfer != null)
                            {
                                cancelToken.ThrowIfCancellationRequested();
                                if (AppConfig.IsEmpty) return;
                                RunTransfer(transfer);
                                transfer = Transfer.GetNextForProcessing(_minPriority);
                            }
                            return;
                        });
                    }
                    Task.WaitAll(tasks);
                }
                catch (OperationCanceledException operationCanceled)
                {
                    // Direct cancellation leaves failureMsg empty; _stopRequested is set in that
                    // case, so Complete runs in forced mode and shows nothing.
                    AppConfig.Logger.Debug(operationCanceled.Message, "Start");
                }
                catch (AggregateException aggEx)
                {
                    // Only the first inner exception decides the message; when several tasks fail,
                    // the others are not inspected.
                    var realEx = aggEx.InnerException;
                    if (realEx == null)
                    {
                        AppConfig.Logger.Error(aggEx, null, false, "Start");
                    }
                    else
                    {
                        // A quit from any task maps to the no-connection text, and a cancellation
                        // maps to null, so a stopped parallel phase reports no failure.
                        if (realEx is QuitTransfersException) failureMsg = AppStrings.Current.SynchronisationFailedNoConn;
                        else if (realEx is OperationCanceledException) failureMsg = null;
                        else failureMsg = AppStrings.Current.SynchronisationFailed;
                        AppConfig.Logger.Error(realEx, null, false, "Start");
                    }
                }
                catch (QuitTransfersException quitEx)
                {
                    // Quit raised during the priority phase: a connection-failure quit stores
                    // false as LastConnectionOk, and an account quit stores true.
                    wasConnectionFailure = !quitEx.IsConnectionFailure;
                    failureMsg = AppStrings.Current.SynchronisationFailedNoConn;
                    AppConfig.Logger.Error(quitEx, null, false, "Start");
                }
                catch (Exception ex)
                {
                    failureMsg = AppStrings.Current.SynchronisationFailed;
                    AppConfig.Logger.Error(ex, null, false, "Start");
                }
                finally
                {
                    AppConfig.DeviceInfo.LastConnectionOk = wasConnectionFailure;
                    lock (StartLock)
                    {
                        if (CancelSource != null) CancelSource.Dispose();
                        CancelSource = null;
                    }
                    // Passing _stopRequested as force means a stopped run shows no notification
                    // and drops its parked callback. Complete clears IsRunning before the queued
                    // restarts below run, which lets the first of them claim a new run.
                    Complete(failureMsg, _stopRequested);
                    Action startAfterStop;
                    lock (StartLock)
                    {
                        // Taken and cleared under the lock so each queued restart runs once; an
                        // exception from the chain is logged so it cannot escape the pool thread.
                        startAfterStop = _startAfterStop;
                        _startAfterStop = null;
                    }
                    try { startAfterStop?.Invoke(); } catch (Exception ex) { AppConfig.Logger.Error(ex, null, false, "Start"); }
                }
            });
        }

        /// <summary>
        /// Asks an active run to cancel; the workers stop at their next loop check, after the
        /// transfer in hand finishes. A disabled, idle worker completes at once in forced mode,
        /// which drops the parked callback. In every other case nothing happens.
        /// </summary>
        public static void Stop()
        {
	        if (IsRunning)
	        {
				lock (StartLock)
				{
					_stopRequested = true;
					if (CancelSource != null) CancelSource.Cancel();
				}
	        }
	        else if (IsDisabled)
	        {
				Complete(null, true);
	        }
        }

        /// <summary>
        /// Ends a run: removes completed transfer records, frees caches, reports the outcome, and
        /// releases or drops the parked callback. All errors are swallowed, and IsRunning is
        /// cleared in the finally block whatever happens.
        /// </summary>
        private static void Complete(string failMsg, bool force = false)
        {
            try
            {
                // Cancelling stops the parallel workers at their next loop check. The Start
                // thread's finally block clears CancelSource before it calls Complete.
                if (CancelSource != null)
                {
                    CancelSource.Cancel();
                    CancelSource = null;
                }

                AppConfig.Logger.Debug("Had Failed Txs: " + TransfersFailed.ToString(), "Complete");

                // Without a user nothing is cleaned up or reported and the parked callback stays
                // parked, but IsRunning is still cleared.
                if (AppConfig.User == null) return;

                // Records that CompleteTransfer marked during the run are removed here, so until
                // this point they stay in storage with Complete status.
                Transfer.DeleteCompleted();
                AppConfig.DeviceInfo?.PurgeIconCache();
                GC.Collect();

                // Forced or silent runs skip both the notification and the screen reload; only the
                // callback handling below still applies.
                if (!force && !IsSilent)
                {
                    // Order of precedence: any failure, then the server's user notice, then the
                    // new task count, then the plain completion message. Any failure text leads to
                    // the fixed no-connection string, and the notice is the only case passed a
                    // link.
                    if (failMsg.HasValue())
                    {
                        AppConfig.DeviceInfo?.ShowNotification(AppStrings.Current.AppName, AppStrings.Current.SynchronisationFailedNoConn, false, null, 5);
                    }
                    else if (_userNotice.HasValue())
                    {
                        AppConfig.DeviceInfo?.ShowNotification(AppStrings.Current.AppName, _userNotice, false, _userNoticeUrl, 0);
                    }
                    else if (_newTaskCount > 0)
                    {
                        AppConfig.DeviceInfo?.ShowNotification(AppStrings.Current.AppName, string.Format(AppStrings.Current.TaskUpdates, _newTaskCount), false, null, 5);
                    }
                    else
                    {
                        AppConfig.DeviceInfo?.ShowNotification(AppStrings.Current.AppName, AppStrings.Current.SynchronisationCompleted, false, null, 5);
                    }

                    // The visible screen is reloaded so it shows the data this run changed.
                    if (AppConfig.Navigation.CurrentPresenter is IScreenPresenter) ((IScreenPresenter)AppConfig.Navigation.CurrentPresenter).Reload(true, false);

                }

                if (force) // Discard this callback
                {
                    _completedCallback = null;
                }
                else
                {
                    // Runs the callback parked by Start, or by a later caller, and leaves none
                    // waiting.
                    HandleCompleteCallback();
                }

            } catch { } finally
            {
	            IsRunning = false;
            }
        }

        /// <summary>
        /// Runs one transfer chosen by its type, falling back to the configured API URL when the
        /// record has none. A QuitTransfersException, whether thrown by a handler or by
        /// HandleTransferError in the catch below, leaves this method and ends the run; any other
        /// exception is recorded on the transfer, and the run goes on.
        /// </summary>
        private static void RunTransfer(Transfer transfer)
        {
            if (string.IsNullOrEmpty(transfer.Url)) transfer.Url = AppConfig.Settings.ApiServiceUrl;

            // The same line is logged before and after the work, so the start and end of a
            // transfer can be paired by thread id and transfer id.
            var msg = "[Thread: " + Thread.CurrentThread.ManagedThreadId + "] " + transfer.TransferType + " TxId:" 
                + transfer.Id + ", TypeId: " + transfer.TypeId + ", Url: " + transfer.Url;
            AppConfig.Logger.Debug(msg, "RunTransfer");
            try
            {
                switch (transfer.TransferType)
                {
                    case TransferType.ProviderFile:
                    case TransferType.ScreenFile:
                    case TransferType.PublicFile:
                    case TransferType.FormEntryFileDown:
                        DownloadFile(transfer);
                        break;
                    case TransferType.DocFile:
                    case TransferType.TaskFile:
                        DownloadChunkedFile(transfer);
                        break;
                    case TransferType.DataSources:
                        DownloadDataSources(transfer);
                        break;
                    case TransferType.HostedDS:
                        DownloadHostedDS(transfer);
                        break;
                    case TransferType.FormEntry:
                        UploadEntry(transfer);
                        break;
                    case TransferType.FormEntryFileUp:
                        UploadFile(transfer);
                        break;
                    case TransferType.TaskUpdate:
                        UploadTask(transfer);
                        break;
                    case TransferType.UserContentSearch:
                        UserContent(transfer);
                        break;
                    case TransferType.UserTaskSearch:
                        UserTaskSearch(transfer);
                        break;
                    default:
                        // An unknown type is only logged; its record is neither completed nor
                        // marked as failed.
                        AppConfig.Logger.Error("Unknown TransferType: " + transfer.TransferType, null, false, "RunTransfer");
                        break;
                }
            }
            catch (QuitTransfersException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleTransferError(ex, transfer);
            }
            finally
            {
                AppConfig.Logger.Debug(msg, "RunTransfer");
            }
        }

        /// <summary>
        /// Marks the record finished and saves it; Complete deletes finished records at the end of
        /// the run.
        /// </summary>
        private static void CompleteTransfer(Transfer transfer)
        {
            transfer.TransferStatus = TransferStatus.Complete;
            transfer.TransferEnd = CoreTime.UtcNow;
            transfer.Update();
        }


        /// <summary>
        /// Records a failure on the transfer and then decides, in this order, whether to quit the
        /// run on connection loss, log out on account errors, keep form and task uploads for the
        /// next full start, delete user-requested or over-retried downloads, or switch to the
        /// provider's next URL.
        /// </summary>
        private static void HandleTransferError(Exception ex, Transfer transfer)
        {
            // With an empty app config nothing is recorded, and the transfer keeps its stored
            // state.
            if (AppConfig.IsEmpty) return;

            transfer.LastError = ex.Message;
            transfer.TransferEnd = CoreTime.UtcNow;
            transfer.TransferStatus = TransferStatus.Error;
            // Attempts counts failures; the check further down deletes a download once the
            // incremented count exceeds 5.
            transfer.Attempts++;
            TransfersFailed = true;

            // Connection loss stops every remaining transfer, except for the two data-source
            // connector types. The record is saved as Error first, so a later full start resets it
            // to pending.
            if (ex.IsConnectionFailure() && transfer.TransferType != TransferType.DSConnectors && transfer.TransferType != TransferType.HostedDS) // Hosted DS could be to a 3rd party
            {
                transfer.Update();
                throw new QuitTransfersException(true);
            }
            // Only failures that are not connection failures are reported as device events.
            if (!ex.IsConnectionFailure()){
                DeviceEvent.TransferFailed(transfer, ex);
            }

            var webEx = ex as WebServiceException;
			if (webEx != null)
			{
				// Unauthorized logs the user out and returns without saving the record or ending
				// the run.
				if (webEx.ErrorCode == "UnauthorizedAccessException")
				{
					AppConfig.Navigation.LogOut(AppStrings.Current.CouldNotLogin, true);
					return;
				}

				// Device limit, user limit and suspension each save the record, log out and end
				// the run; QuitTransfersException(false) is not a connection failure, so
				// LastConnectionOk stays true.
				if (webEx.ErrorCode == "DeviceLimitException")
				{
					transfer.Update();
					AppConfig.Navigation.LogOut(AppStrings.Current.DeviceLimitsMessage, true);
                    throw new QuitTransfersException(false);
				}
				
				if (webEx.ErrorCode == "UserLimitException")
				{
					transfer.Update();
					AppConfig.Navigation.LogOut(AppStrings.Current.UserLimitsMessage, true);
                    throw new QuitTransfersException(false);
				}

				if (webEx.ErrorCode == "AccountSuspendedException")
				{
					transfer.Update();
					AppConfig.Navigation.LogOut(AppStrings.Current.AccountSuspendedMessage, true);
                    throw new QuitTransfersException(false);
				}
			}

			// Retry limit for forms - no change in url
			if (transfer.TransferType == TransferType.FormEntry || transfer.TransferType == TransferType.FormEntryFileUp
                || transfer.TransferType == TransferType.FormEntryFileDown || transfer.TransferType == TransferType.TaskUpdate)
            {
				// These stay in Error status with no limit on attempts; a Start with a minimum
				// priority below 10 resets them to pending.
				transfer.Update();
				return;
			}

			// No retry limit for downloads

			if (transfer.Priority == 10)
			{
				// Download that the user has requested (for this reason it's got the lowest queue)
				transfer.Delete();
				return;
			}

            // Example: a download whose Attempts was 5 becomes 6 above and is deleted here, while
            // one that has just become 5 is kept for retry.
            if (transfer.Attempts > 5)
            {
	            transfer.Delete();
	            return;
            }

			// Check if there is a secondary url to use
			var provider = AppConfig.Provider;
			// Provider URLs are tried in the order primary, secondary, tertiary. Only a move to
			// another URL sets the record back to pending; otherwise it stays in Error until a
			// full start resets it. Example: a transfer on PrimaryUrl, with SecondaryUrl set,
			// moves to SecondaryUrl.
			if (provider != null)
			{
				if (!string.IsNullOrEmpty(provider.SecondaryUrl) && provider.PrimaryUrl == transfer.Url)
				{
					transfer.Url = provider.SecondaryUrl;
					transfer.TransferStatus = TransferStatus.Pending;
				}
				else if (!string.IsNullOrEmpty(provider.TertiaryUrl) && provider.SecondaryUrl == transfer.Url)
				{
					transfer.Url = provider.TertiaryUrl;
					transfer.TransferStatus = TransferStatus.Pending;
				}
			}

			transfer.Update();
		}

		/// <summary>
		/// Posts the ETag and status of every local task, with LastTaskCheck, so the server can
		/// compare them; ProcessUserTaskSearchResponse calls this again while more pages remain, so
		/// one transfer covers all pages.
		/// </summary>
		private static void UserTaskSearch(Transfer transfer)
        {
            var lastAccessKey = ServiceAccess.MakeAccessKey(transfer.ProviderId);
            var request = new TaskSearch
            {
                AccessKey = lastAccessKey,
                LastUpdated = DateTime.SpecifyKind(AppConfig.User.LastTaskCheck, DateTimeKind.Utc),
                TaskTags = new List<EntityTag>()
            };

            var tasks = Models.Task.GetTasks(false);
            foreach (var task in tasks)
            {
                request.TaskTags.Add(new EntityTag { Id = task.Id, ETag = task.ETag, Status = task.Status.ToString() });
            }

            TaskSearchResponse r = null;
            using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 20) })
            {
                r = client.Post<TaskSearchResponse>("tasksearch", request);
            }

            ProcessUserTaskSearchResponse(r, transfer);
        }

        /// <summary>
        /// Applies one task-search page: stores new tasks, removes local ones the server no longer
        /// lists, advances LastTaskCheck, and then either fetches the next page or completes the
        /// transfer.
        /// </summary>
        private static void ProcessUserTaskSearchResponse(TaskSearchResponse response, Transfer transfer)
        {
            // Read before new tasks are stored, so tasks added from this page are never checked
            // against TaskIds.
            var localTasks = Models.Task.GetTasks(false);

            if (response.NewTasks != null && response.NewTasks.Count > 0)
            {
                foreach (var task in response.NewTasks)
                {
                    if (Synotec.Mobile.Models.Task.FromDownload(task, transfer.Priority)) _newTaskCount ++;
                }
            }

            if (localTasks != null)
            {
                foreach (var localTask in localTasks)
                {
                    // A null TaskIds deletes nothing, while an empty list deletes every local task
                    // read above.
                    if (response.TaskIds != null && !response.TaskIds.Exists(i => i == localTask.Id)) localTask.Delete();
                }
            }

            // LastTaskCheck is kept in UTC: a local time is converted, and any other kind is
            // relabelled as UTC without shifting the value.
            if (response.LastUpdated.Kind == DateTimeKind.Local) {
                AppConfig.User.LastTaskCheck = response.LastUpdated.ToUniversalTime();
            } else {
                AppConfig.User.LastTaskCheck = DateTime.SpecifyKind (response.LastUpdated, DateTimeKind.Utc);
            }

            if (response.UserData != null) AppConfig.User.FromUserTx(response.UserData);
            AppConfig.User.Upsert();

            // The next page's request is built from the LastTaskCheck just saved, so when a later
            // page fails, the earlier pages' tasks and check time stay saved.
            if (response.HasMoreTasks) UserTaskSearch(transfer);
            else CompleteTransfer(transfer);
        }

        /// <summary>
        /// Asks the server for user, provider, screen and document changes, sending the ETag of
        /// every local screen and document definition along with the provider and translation tags,
        /// push id and app version; ProcessUserContentResponse applies the result.
        /// </summary>
        private static void UserContent(Transfer transfer)
        {
            var request = new UserContentTx
            {
                AccessKey = ServiceAccess.MakeAccessKey(transfer.ProviderId),
                LastUpdated = DateTime.SpecifyKind(AppConfig.User.LastContentCheck, DateTimeKind.Utc),
                ProviderTag = AppConfig.Provider.ETag,
                TranslationsTag = AppConfig.Provider.TranslationsETag,
                ScreenTags = new List<EntityTag>(),
                DocTags = new List<EntityTag>(),
                PnsId = AppConfig.User.PnsIdPlain,
                AppVersion = AppConfig.FullAppVersion,
                WebForm = AppConfig.WebForm
            };

            //Set the location with the user update
            if (AppConfig.Provider.Config.LogUserLocation && AppConfig.Geo.LastPosition != null)
                request.Location = AppConfig.Geo.LastPosition;

            // For the testing providers the screen query passes false as its second argument; the
            // same provider check drives the MarkedForDeletion handling in the response.
            var ignoreSamllScreenHashCheck = AppConfig.Provider.MasterId.In(TestingProviderMasterId) || AppConfig.Provider.Id.In(TestingProviderId);

            var screens = Screen.GetAll<Screen>(null, !ignoreSamllScreenHashCheck);
            foreach (var screen in screens)
            {
                request.ScreenTags.Add(new EntityTag() { Id = screen.Id, ETag = screen.ETag });
            }

            var docDefs = DocDefinition.GetAll();
            foreach (var docDef in docDefs)
            {
                request.DocTags.Add(new EntityTag() { Id = docDef.Id, ETag = docDef.ETag });
            }

            UserContentTxResponse r = null;
            using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 30) })
            {
                r = client.Post<UserContentTxResponse>("usercontent", request);
            }

            ProcessUserContentResponse(r, transfer);
        }

        /// <summary>
        /// Applies the user-content response in this order: user fields, provider and translations,
        /// screens, documents, missing-file and dump requests, and finally the saved user. If the
        /// user has logged out it throws, and HandleTransferError records that as an ordinary
        /// failure.
        /// </summary>
        private static void ProcessUserContentResponse(UserContentTxResponse r, Transfer transfer)
        {
            if (AppConfig.User == null) throw new ArgumentException("User has logged out");

            // Stored for Complete, which prefers this notice to the task count.
            _userNotice = r.UserNotice;
            _userNoticeUrl = r.UserNoticeUrl;

            // Null means no change, so the stored value is kept; the same holds for the user
            // groups below.
            if (r.MetaDataJsv != null)
            {
                AppConfig.User.MetaDataJsv = r.MetaDataJsv;
            }

            if (r.UserGroupsJsv != null)
            {
                AppConfig.User.UserGroupsJsv = r.UserGroupsJsv;
            }

            if (r.ProviderUpdate != null)
			{
				Provider.FromDownload(r.ProviderUpdate);
			}

			//Download Strings file and update provider
			if (r.NewTranslationJsv != null)
			{
				AppStrings.Current.StoreTranslationJsv(r.NewTranslationJsv);
				AppConfig.Provider.TranslationsETag = r.TranslationETag;
				AppConfig.Provider.Update();
			}

			if (r.AppConfig != null)
			{
				//A copy of the new Provider, maybe with a new URL - in which case the transfer is completed on a different URL
				AppConfig.Provider.FromDownload(r.AppConfig, transfer);
			}

			//Remove screens no longer available
			var localScreens = Screen.GetAll<Screen>(null, false);
            // Local screens are read after the provider changes but before new screens are added,
            // so screens arriving in this response are not deleted.
            var isTestProvider = AppConfig.Provider.MasterId.In(TestingProviderMasterId) || AppConfig.Provider.Id.In(TestingProviderId);
            foreach (var localScreen in localScreens)
            {
                // A null ScreenIds removes every local screen.
                if (r.ScreenIds == null || !r.ScreenIds.Contains(localScreen.Id))
                {
                    localScreen.Delete();
                    continue;
                } 

                //Testing/Preview flags
                //for an existing screen is the MarkedForDeletion flag is no longer set them set the local flag
                if (isTestProvider)
                {
                    if (localScreen.MarkedForDeletion)
                    {
                        localScreen.MarkedForDeletion = false;
                        localScreen.Update();
                    }
                }
            }


			//Add new screens
            if (r.NewScreens != null && r.NewScreens.Count > 0)
            {
                foreach (var screen in r.NewScreens)
                {
                    Screen.FromDownload(screen, transfer.Priority);
                }
            }

			//Remove docs no longer available
			var localDocDefs = DocDefinition.GetAll();
			foreach (var localDoc in localDocDefs)
			{
				if (localDoc.CanDelete(r.DocIds))
				{
					localDoc.Delete();
				}
			}

			//Add new docs
			if (r.NewDocs != null && r.NewDocs.Count > 0)
			{
				foreach (var doc in r.NewDocs)
				{
					// New document definitions are stored with priority 1, while screens and data
					// sources take the transfer's priority.
					DocDefinition.FromDownload(doc, 1);
				}
			}

			// Removes from each request the files listed in CompletedFileRequests, those already
			// queued as form-entry uploads (matched by file name, ignoring case) and those absent
			// from the entry's data directory, then passes what is left to SupportUtils. Any
			// failure here is swallowed so it cannot fail the content transfer.
			if (r.MissingFileRequests.HasValues())
			{
				try
				{
					// Created on first use so the filter below can call Contains.
					if (AppConfig.User.CompletedFileRequests == null) AppConfig.User.CompletedFileRequests = new List<string>();

					var existingTransfers = Transfer.Get(TransferType.FormEntryFileUp);
					foreach (var request in r.MissingFileRequests)
					{
						var fileDir = FormEntry.GetDataDirectory(request.EntryId);
                            request.FileNames.RemoveAll(f => AppConfig.User.CompletedFileRequests.Contains(f) ||
							                                 existingTransfers.Any(t => Path.GetFileName(t.FilePath).FastEqualsIgnoreCase(f)) ||
                                                               !AppConfig.FileSystem.FileExists(Path.Combine(fileDir, f)));
					}

					SupportUtils.UploadMissingFiles(r.MissingFileRequests);
				}
				catch (Exception)
				{

				}
			}

            // A dump is taken only when the request differs from the last one handled;
            // LastDumpRequest is saved below, so the same request is not repeated on the next
            // sync.
            if (r.DumpRequest.HasValue() && AppConfig.User.LastDumpRequest != r.DumpRequest)
            {
                try
                {
                    var userDbPath = DbHelper.UsersDbPath;
                    var appDbPath = DbHelper.AppDbPath;

                    //Close currents connections if exists (new DB complete dump created below)
                    DbHelper.ResetConnections();

                    // The upload runs on a pool thread so this transfer does not wait for it; a
                    // copy failure is logged, and the rest of the response is still applied.
                    AppConfig.FileSystem.FileCopy(userDbPath, userDbPath + ".copy");
                    AppConfig.FileSystem.FileCopy(appDbPath, appDbPath + ".copy");
                    ThreadPool.QueueUserWorkItem(w =>
                    {
                        SupportUtils.UploadAppState(r.DumpRequest, userDbPath, appDbPath);
                    });
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("TransferWorker.ProcessUserContentResponse", ex);
                }
            }

            AppConfig.User.LogLevel = r.LogLevel;
            AppConfig.User.StartScreenKey = r.StartScreenKey;
            AppConfig.User.LastContentCheck = DateTime.SpecifyKind(r.LastUpdated, DateTimeKind.Utc);
            AppConfig.User.LastDumpRequest = r.DumpRequest;
            // The provider id falls back to 0 when no provider is loaded.
            AppConfig.User.ProviderId = AppConfig.Provider?.Id ?? 0;
            AppConfig.User.ProviderName = AppConfig.Provider?.Name;
            // An empty ConfigJsv keeps the stored config, while ScreenIds and DocIds are replaced
            // unconditionally, even with null.
            if (r.ConfigJsv.HasValue()) AppConfig.User.ConfigJsv = r.ConfigJsv;
            AppConfig.User.ScreenIds = r.ScreenIds;
			AppConfig.User.DocIds = r.DocIds;

            // Saved before the transfer is marked complete, so a failure while saving leaves the
            // transfer to HandleTransferError.
            AppConfig.User.Upsert();
            AppConfig.SetUser(AppConfig.User); //Update the AppConfig static property to represent the AppUser [table]


            CompleteTransfer(transfer);
        }

        /// <summary>
        /// Checks one data source (TypeId set) or all of them for changes since a single date. The
        /// date sent is the oldest LastUpdated among the lists; an empty or untagged non-app list
        /// pulls it back to ten years ago at most and sends an empty ETag.
        /// </summary>
        private static void DownloadDataSources(Transfer transfer)
        {
            var dateToCheck = DateTime.MinValue;
            var dsIds = new List<Guid>();
            var dsTags = new List<EntityTag>();
            if (transfer.TypeId != Guid.Empty)
            {
                dsIds.Add(transfer.TypeId);
                dsTags.Add(new EntityTag { Id = transfer.TypeId });
                var ds = DataSource.Get(transfer.TypeId);
                if (ds != null)
                {
                    dsTags[0].ETag = ds.ETag;

                    // In single mode a list with rows sends its own LastUpdated, and an empty list
                    // sends an empty ETag and keeps DateTime.MinValue; a list not found locally is
                    // sent with no ETag and MinValue.
                    if (ds.RowCount > 0)
                    {
                        dateToCheck = ds.LastUpdated;
                    }
                    else
                    {
                        dsTags[0].ETag = string.Empty;
                    }
                }
            }
            else
            {
                var ds = DataSource.GetAll();
                if (ds != null)
                {
                    foreach (var list in ds)
                    {
                        dsIds.Add(list.Id);
                        var dsTag = new EntityTag { Id = list.Id, ETag = list.ETag };

                        //Empty lists must reset the query time to never
                        //as the 'next' time should be a big query as it indicates that
                        //the data is out of date from an empty previous query
                        if (!AppDataSource.IsAppType(list.Id))
                        {
                            if (list.RowCount == 0 || string.IsNullOrEmpty(list.ETag))
                            {
                                dateToCheck = CoreTime.Now.AddYears(-10);
                                dsTag.ETag = string.Empty;
                            }
                        }
                        dsTags.Add(dsTag);

                        // Example: lists updated on day 5 and day 3 give day 3. An empty non-app
                        // list anywhere sets the date to ten years ago, and after that only lists
                        // older than that push it further back.
                        if (dateToCheck == DateTime.MinValue || list.LastUpdated < dateToCheck)
                        {
                            dateToCheck = list.LastUpdated;
                        }
                    }
                }
            }

            // With nothing to check, the transfer completes without a request.
            if (dsIds.Count == 0)
            {
                CompleteTransfer(transfer);
                return;
            }

            var r = new DataSourceTx
            {
                AccessKey = ServiceAccess.MakeAccessKey(transfer.ProviderId),
                Ids = dsIds,
                LastUpdated = DateTime.SpecifyKind(dateToCheck, DateTimeKind.Utc),
                DataSourceTags = dsTags
            };

            DataSourceTxResponse response = null;
            using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 2, 0) })
            {
                response = client.Post<DataSourceTxResponse>("datasources", r);
            }

            ProcessDataSourceResponse(response, transfer, dsIds);
        }


        /// <summary>
        /// Applies a data-source response: removes deleted lists, stores updated ones stamped with
        /// the server time, then stamps every requested list with that time so the next request
        /// starts from it.
        /// </summary>
        private static void ProcessDataSourceResponse(DataSourceTxResponse r, Transfer transfer, List<Guid> ids)
        {
            // A null response completes the transfer without touching any list.
            if (r == null)
            {
                CompleteTransfer(transfer);
                return;
            }

            // Server time, labelled UTC without conversion; it is used both for stored rows and
            // for the lists' next check date.
            var lastUpdated = DateTime.SpecifyKind(r.LastUpdated, DateTimeKind.Utc);

            if (r.Deleteds != null && r.Deleteds.Count > 0)
            {
                foreach (var deleteId in r.Deleteds)
                {
                    var list = DataSource.Get(deleteId);
                    if (list != null) list.Delete();
                }
            }

            if (r.Updateds != null && r.Updateds.Count > 0)
            {
                foreach (var list in r.Updateds)
                {
                    DataSource.FromDownload(list, lastUpdated, transfer.Priority);
                }
            }

            var hostedDSUpdates = false;
            // Lists are read again after the updates above, so a list just deleted or unknown
            // locally is skipped; in single mode that case is logged.
            if (transfer.TypeId != Guid.Empty)
            {
                var list = DataSource.Get(transfer.TypeId);
                if (list != null)
                {
                    list.LastUpdated = lastUpdated;
                    list.Update();
                    if (list.HasConnector()) hostedDSUpdates = true;
                }
                else
                {
                    AppConfig.Logger.Error("Expected to find List for id " + transfer.TypeId, null, false, "ProcessDataSourceResponse");
                }
            }
            else if (ids != null)
            {
                foreach (var id in ids)
                {
                    var list = DataSource.Get(id);
                    if (list != null)
                    {
                        list.LastUpdated = lastUpdated;
                        list.Update();
                        if (list.HasConnector()) hostedDSUpdates = true;
                    }
                }
            }

            //updates to hosted ds could impact connectors in their search/secondary search forms - set a flag to update
            // Only "connector" based DS are query on the provider - not the underling "hosted" ones
            if (hostedDSUpdates) TransferScheduler.HostedDataSources(transfer.Priority, null, false);

            CompleteTransfer(transfer);
        }


        /// <summary>
        /// Fetches hosted connector data from the transfer's URL, extended with provider id,
        /// integration key, URL-encoded email and device id. The parameters are appended with a
        /// leading ampersand, so the stored URL is expected to hold a query string already.
        /// </summary>
        private static void DownloadHostedDS(Transfer transfer)
        {
            var hostedDSIntegrationKey = AppConfig.Provider.DecryptPublicKey();
            // A null key completes the transfer without any request.
            if (hostedDSIntegrationKey == null)
            {
                //Should normally never be - a pref - but no integration key available, just return the tx
                CompleteTransfer(transfer);
                return;
            }

            var url = transfer.Url;// Support for dynamic update whilst transfer active
            try
            { 
                url += "&providerid={0}&integrationkey={1}&email={2}&deviceid={3}".FormatWith(
                    AppConfig.Provider.Id, hostedDSIntegrationKey, HttpUtility.UrlEncode(AppConfig.User.EmailAddress),
                    AppConfig.User.DeviceIdPlain);

                var hcResponse = url.GetJsonFromUrl().FromJson<HostedConnectorResponse>();
                ProcessHostedConnectorResponse(hcResponse);

            }
            catch (Exception ex)
            {
                // The URL is attached to the exception before it is rethrown; in
                // HandleTransferError a connection failure of this type does not end the run.
                ex.Data["HostedDSUrl"] = transfer.Url;
                throw;
            }

            CompleteTransfer(transfer);
        }

        /// <summary>
        /// Each returned data source is matched by external id, and unknown ids are skipped. Its
        /// rows are replaced under the list's own lock object, then the connector time is saved.
        /// </summary>
        private static void ProcessHostedConnectorResponse(HostedConnectorResponse r)
        {
            if (r == null || r.DataSources == null || r.DataSources.Count == 0) return;
            foreach (var d in r.DataSources)
            {
                var list = DataSource.GetByExternalId(d.Id);

                if (list != null)
                {
                    lock (list.GetLockObj())
                    {
                        list.FromHostedConnector(d);
                    }

                    list.ConnectorLastUpdated = r.LastUpdated;
                    list.Update();
                }

            }
        }

		/// <summary>
		/// Asks the service to prepare a chunked download for the file named by the transfer's
		/// path, then hands the response to FileDownloader.
		/// </summary>
		private static void DownloadChunkedFile(Transfer transfer)
		{
			var uniqueServerFilename = Path.GetFileName(transfer.FilePath);
			AppConfig.Logger.Debug(transfer.Id + ": DownloadFile: ", uniqueServerFilename);

			var r = new DownloadTx
			{
				AccessKey = ServiceAccess.MakeAccessKey(transfer.ProviderId),
				Id = transfer.TypeId,
				Filename = uniqueServerFilename,
				Type = transfer.TransferType
			};

			DownloadTxResponse response;
			using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 30) })
			{
				response = client.Post<DownloadTxResponse>("download", r);
			}

			ProcessChunkedFileDownload(response, transfer);
		}

		private static void ProcessChunkedFileDownload(DownloadTxResponse r, Transfer transfer)
		{
			// A service error becomes an exception recorded through HandleTransferError; it is not
			// thrown here, so the run continues unless that call quits it.
			if (r != null && r.ResponseStatus != null && r.ResponseStatus.ErrorCode != null)
			{
				HandleTransferError(new Exception(r.ResponseStatus.ErrorCode + ": " + r.ResponseStatus.Message),
					transfer);
				return;
			}

			// The response is queued and DownloadAll is started before the document is flagged and
			// the transfer completed.
			FileDownloader.AddToDownloads(transfer.FilePath, r);
			FileDownloader.DownloadAll();

            //Set doc as downloaded if the user is expecting it to be available for viewing/download immediately
            if (transfer.TransferType == TransferType.DocFile)
            {
                // Only document files flag their definition as downloaded; task files just
                // complete.
                var def = DocDefinition.Get(transfer.TypeId);
                def.IsFileDownloaded = true;
                def.Update();
            }

			CompleteTransfer(transfer);
		}

		/// <summary>
		/// Public files use the stored URL as is; other types fetch from the direct files endpoint
		/// built for the file name in the transfer's path. ProcessFileDownload writes the response
		/// stream.
		/// </summary>
		private static void DownloadFile(Transfer transfer)
		{
			string downloadUrl = string.Empty;
			if (transfer.TransferType == TransferType.PublicFile)
			{
				downloadUrl = transfer.Url;
			}
			else
			{
				var uniqueServerFilename = Path.GetFileName(transfer.FilePath);
				downloadUrl = GetDirectFilesUrl(transfer, uniqueServerFilename);
			}

			AppConfig.Logger.Debug(transfer.Id + ": DownloadFile: ", downloadUrl);

			using (var webClient = new WebDownload(60000))
			{
				using (var downloadStream = webClient.OpenRead(new Uri(downloadUrl, UriKind.Absolute)))
				{
					ProcessFileDownload(downloadStream, transfer);
				}
			}
		}

		private static void ProcessFileDownload(Stream responseStream, Transfer transfer)
		{
			// FileMode.Create replaces any existing file, so a retry starts from an empty file.
			using (var f = AppConfig.FileSystem.FileOpen(transfer.FilePath, FileMode.Create))
			{
				int count;
				var data = new byte[1024 * 1024];
				// Copies in 1 MiB blocks until Read returns 0 at the end of the stream.
				while ((count = responseStream.Read(data, 0, data.Length)) != 0)
				{
					f.Write(data, 0, count);
				}
				f.Flush();
				f.Close();
			}

			if (!string.IsNullOrEmpty(transfer.Details)) // Details is originalServerFilename in this case
			{
				AppConfig.DeviceInfo.RemoveFromIconCache(transfer.Details);
			}

            CompleteTransfer(transfer);
        }

		/// <summary>
		/// Uploads a saved form entry; an entry that is no longer stored counts as done.
		/// </summary>
		private static void UploadEntry(Transfer transfer)
		{
			var entry = FormEntry.Get(transfer.TypeId);
			if (entry == null)
			{
				CompleteTransfer(transfer);
				return;
			}
			
			var entryData = entry.ToDTO();


			var request = new FormEntryTx
			{
				AccessKey = ServiceAccess.MakeAccessKey(entryData.ProviderId),
				Data = entryData
			};

            // With a support login that does not upload for real, the response is simulated, so
            // file uploads are still scheduled and the entry cleaned up without any request.
            if(AppConfig.SupportLogin != null && !AppConfig.SupportLogin.UploadFormForReal){
				ProcessEntryResponse (new FormEntryTxResponse (), transfer, entry, entryData.FileNames);
				return;
			}

			FormEntryTxResponse response;
			using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 30) })
			{
				response = client.Post<FormEntryTxResponse>("formentry", request);
			}

			ProcessEntryResponse(response, transfer, entry, entryData.FileNames);
		}

		private static void ProcessEntryResponse(FormEntryTxResponse response, Transfer transfer, FormEntry entry, List<string> fileNames)
		{
			// Runs before any cleanup, so the upload records are created from the entry's current
			// id, provider and data directory with priority 2.
			TransferScheduler.EntryFileUpload(fileNames, entry.Id, entry.ProviderId, entry.DataDirectory, 2);

            //Cleanup Entry
            if (!entry.FormScreen.HasPrintingTemplate && !entry.FormScreen.IsEditable)
            {
                // Entries whose screen has a printing template or is editable are kept locally
                // after upload.
                entry.Delete(false);
            }

			CompleteTransfer(transfer);
		}

        /// <summary>
        /// Uploads a task; a task that is no longer stored counts as done. After a successful post,
        /// a completed task is removed locally.
        /// </summary>
        private static void UploadTask(Transfer transfer)
        {
            var task = Synotec.Mobile.Models.Task.Get(transfer.TypeId);
            if (task == null)
            {
                CompleteTransfer(transfer);
                return;
            }

			var taskData = task.ToDTO();

			var request = new Synotec.Common.ServiceModel.Mobile.TaskUpdate
			{
				AccessKey = ServiceAccess.MakeAccessKey(task.ProviderId),
				Task = taskData
			};
			
			TaskUpdateResponse response;
            using (var client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 30) })
            {
                response = client.Post<TaskUpdateResponse>("taskupdate", request);
            }

            ProcessTaskUploadResponse(response, transfer, task);
        }

        private static void ProcessTaskUploadResponse(TaskUpdateResponse r, Transfer transfer, Synotec.Mobile.Models.Task task)
		{
            if (task.Status == TaskStatus.Completed) task.Delete();
            CompleteTransfer(transfer);
        }

        /// <summary>
        /// Uploads one form-entry file. Files under 102400 bytes are posted directly to the files
        /// endpoint; larger ones register a chunked upload that the upload service carries out, and
        /// the transfer completes once the parts are registered.
        /// </summary>
        private static void UploadFile(Transfer transfer)
		{
            // Any other type, or a file no longer on disk, is treated as done.
            if (transfer.TransferType != TransferType.FormEntryFileUp || !AppConfig.FileSystem.FileExists(transfer.FilePath))
            {
                CompleteTransfer(transfer);
                return;
            }

            if (AppConfig.SupportLogin != null && !AppConfig.SupportLogin.UploadFormForReal) {
                ProcessUploadDirectResponse (new FileTxResponse { }, transfer);
                return;
            }

            JsonServiceClient client = null;

            var uploadFileName = Path.GetFileName(transfer.FilePath);
			var uploadFileSize = AppConfig.FileSystem.FileLength(transfer.FilePath);

			//Upload file responses
			const int directFileUploadLimit = 102400;
			// Example: a 50,000-byte file goes direct, while a 102,400-byte file goes through the
			// chunked path, as the check is strictly less than.
			if (uploadFileSize < directFileUploadLimit)
			{
				// Uploads are given unique names, as files with the same name are not uploaded reliably
                //If a FileInfo was entered the master entry file will be JSON embedded and should NOT be suffixed (and would fail anyway)
                
                if (uploadFileName.HasValue() && FormEntry.IsInternalFileName(uploadFileName))
				{
					// Example: internal name n with entity id G and provider 7 becomes n.G.7.
					uploadFileName = string.Format("{0}.{1}.{2}", uploadFileName, transfer.TypeId, transfer.ProviderId);
				}
				var directFileUrl = GetDirectFilesUrl(transfer, uploadFileName);
				AppConfig.Logger.Debug(transfer.Id + ": UploadFile: " + directFileUrl, "UploadFile");

                if (AppConfig.Provider != null && (AppConfig.Provider.MasterId.In(UploadLogProviderIds) || AppConfig.Provider.Id.In(UploadLogProviderIds))) {
                    AppConfig.Logger.Error (string.Format ("UploadFile (Direct) (Starting) - EntryID: {0}, FileName: {1}, FilePath: {2}, FileUrl: {3}", transfer.TypeId, uploadFileName, transfer.FilePath, directFileUrl), null, true, "UploadFile");
				}

				client = new JsonServiceClient() { Timeout = new TimeSpan(0, 0, 15) };
				try
				{
					// The stream is closed before the response is processed, because
					// CompleteFileTransfer may delete the file.
					using (var f = AppConfig.FileSystem.FileOpen(transfer.FilePath, FileMode.Open))
					{
						var response = client.PostFile<FileTxResponse>(directFileUrl, f, uploadFileName, "application/octet-stream");
						f.Close();
						ProcessUploadDirectResponse(response, transfer);
					}
				}
				catch (Exception ex) when (!(ex is QuitTransfersException))
				{
                    // The filter lets a QuitTransfersException raised by HandleTransferError
                    // inside ProcessUploadDirectResponse pass on to RunTransfer; other failures
                    // are recorded here.
                    if (AppConfig.Provider != null && (AppConfig.Provider.MasterId.In(UploadLogProviderIds) || AppConfig.Provider.Id.In(UploadLogProviderIds))) {
                        AppConfig.Logger.Error (string.Format ("UploadFile (Direct) (UploadDirectException) - EntryID: {0}, FileName: {1}, FilePath: {2}", transfer.TypeId, uploadFileName, transfer.FilePath), ex, null, true);
					}
					HandleTransferError(ex, transfer);
				}
			}
			else
			{
				var request = new UploadTx
				{
					AccessKey = ServiceAccess.MakeAccessKey(transfer.ProviderId),
					Id = transfer.TypeId,
					Filename = uploadFileName,
					Type = TransferType.FormEntryFileUp,
					Bytes = (int)uploadFileSize
				};

				AppConfig.Logger.Debug("TransferWorker " + transfer.Id + ": UploadFile", uploadFileName + ", bytes: " + uploadFileSize);
				
				// The chunked registration uses the transfer's base URL; its errors are not caught
				// here and reach HandleTransferError through RunTransfer.
				client = new JsonServiceClient(transfer.Url) { Timeout = new TimeSpan(0, 0, 30) };
				var response = client.Post<UploadTxResponse>("upload", request);

				ProcessUploadChunkedResponse(response, transfer);
			}
		}

		/// <summary>
		/// Turns a service error into a recorded failure; otherwise queues the file's parts with
		/// FileUploader, starts the upload service and completes the transfer without waiting for
		/// the parts.
		/// </summary>
		private static void ProcessUploadChunkedResponse(UploadTxResponse r, Transfer transfer)
		{
			if (r != null && r.ResponseStatus != null && r.ResponseStatus.ErrorCode != null)
			{
				HandleTransferError(new Exception(r.ResponseStatus.ErrorCode + ": " + r.ResponseStatus.Message), transfer);
				return;
			}

            var endPoints = FileUploader.AddToUploads(transfer.FilePath, r);

            if (AppConfig.Provider != null && (AppConfig.Provider.MasterId.In(UploadLogProviderIds) || AppConfig.Provider.Id.In(UploadLogProviderIds))){

                // Joins the part endpoints as [a;b;] for the provider-specific log line.
                var partNameString = "[";
                endPoints.ForEach(p =>
                                  {
                    partNameString += p + ";";
                });
                partNameString += "]";
                AppConfig.Logger.Error (string.Format ("UploadFile (Parts) (ProcessUploadChunkedResponse) - EntryID: {0}, FilePath: {1}, ChunkSize:{2}, UploadName:{3}, ResponseParts:{4}, PartCreatedCount:{5}, PartNames:{6}", transfer.TypeId, transfer.FilePath, r?.ChunkSize, r?.UploadName, r?.Parts, endPoints.Count, partNameString), null, true, "ProcessUploadChunkedResponse");
			}

            AppConfig.UploadService.Run();

			CompleteFileTransfer(transfer);
		}

		private static void ProcessUploadDirectResponse(FileTxResponse r, Transfer transfer)
		{
			// The simulated support-login response has no status, so it goes straight to
			// completion.
			if (r != null && r.ResponseStatus != null && r.ResponseStatus.ErrorCode != null)
			{
				HandleTransferError(new Exception(r.ResponseStatus.ErrorCode + ": " + r.ResponseStatus.Message), transfer);
				return;
			}

            if (AppConfig.Provider != null && (AppConfig.Provider.MasterId.In(UploadLogProviderIds) || AppConfig.Provider.Id.In(UploadLogProviderIds))){
                AppConfig.Logger.Error (string.Format ("UploadFile (Direct) (ProcessUploadDirectResponse) - EntryID: {0}, FilePath: {1}, ErrorCode:{2}", transfer.TypeId, transfer.FilePath, r?.ResponseStatus?.ErrorCode), null, true, "ProcessUploadDirectResponse");
			}


			CompleteFileTransfer(transfer);
		}

        /// <summary>
        /// For a form-entry upload whose entity id has no history entry, the local file is deleted
        /// and its folder is removed once empty; otherwise the files stay. In both cases the
        /// transfer is marked complete.
        /// </summary>
        private static void CompleteFileTransfer(Transfer transfer)
        {
            if (transfer.TransferType == TransferType.FormEntryFileUp && HistoryEntry.Get (transfer.TypeId) == null)
            {
                if (AppConfig.FileSystem.FileExists(transfer.FilePath))
                {
                    AppConfig.FileSystem.FileDelete(transfer.FilePath);
                }

                var folderPath = Path.GetDirectoryName(transfer.FilePath);
                var fileList = AppConfig.FileSystem.DirectoryList(folderPath, false);
                if (fileList == null || fileList.Length == 0)
                {
                    AppConfig.FileSystem.DirectoryDelete(folderPath);
                }
            }

            CompleteTransfer (transfer);
        }
	   
		/// <summary>
		/// Example: with base URL B, type ProviderFile, file a.jpg, key K, provider 7 and id G, the
		/// result is B followed by
		/// files/ProviderFile?filename=a.jpg&amp;accesskey=K&amp;providerid=7&amp;id=G. The access
		/// key is made from the loaded provider's id, while providerid comes from the transfer.
		/// </summary>
		private static string GetDirectFilesUrl(Transfer transfer, string filename)
		{
			return transfer.Url + string.Format(_fileUrl,
				transfer.TransferType, filename,
				ServiceAccess.MakeAccessKey(AppConfig.Provider.Id), transfer.ProviderId, transfer.TypeId);
		}

		/// <summary>
		/// Runs the callback already parked, if any, then parks the new one (or none), all while
		/// holding the lock, so two callers cannot run the same callback twice. Example: Start
		/// parks A; CheckForUpdates during the run parks B and runs A at once; Complete then runs
		/// B.
		/// </summary>
		private static void HandleCompleteCallback(Action newCallback = null)
		{
            lock (CompleteCallbackLock){
				if (_completedCallback != null) _completedCallback();
				_completedCallback = newCallback;
			}
		}
    }
}
