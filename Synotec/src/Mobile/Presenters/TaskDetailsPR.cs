/*
 * Runs the details page for one task: it loads the task and its activities by id, binds the page
 * controls and handles claiming, reassigning, accepting, rejecting, activity taps and completion.
 * Most controls get visibility lambdas that read the model or presenter fields, so a state change
 * shows once UpdateUI is called. Claim and reassign are server calls through
 * JsonServiceClient.PutAsync, with a 10 second timeout and separate result and failure callbacks.
 * Local status changes save the model, publish DSUpdateEndMessage for TASKS_OPEN, queue the task
 * with TransferScheduler and start TransferWorker if it is idle. InitialiseModel must run before
 * InitialisePage, because every binding reads Model and Activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Mobile.Workers;
using ServiceStack;
using ServiceStack.Common;
using ServiceStack.ServiceClient.Web;
using TaskStatus = Synotec.Common.TaskStatus;

namespace Synotec.Mobile.Presenters
{
    public class TaskDetailsPR : PagePresenterBase<Models.Task, TaskDetailsVPage>
    {
        /// <summary>
        /// The activity last passed to ActivitySelected. The ReadDoc callback and OpenFormEntry
        /// read it later, so it must stay set until they run.
        /// </summary>
        private TaskActivity _selectedActivity;

        /// <summary>
        /// Set by CallReassignService and read by ReassignResult. False means the response carries
        /// the list of users; true means it is the outcome of an actual reassignment.
        /// </summary>
        private bool IsReassigning = false;
        /// <summary>
        /// Set to true by the first Reject tap that has no reason. This code never sets it back to
        /// false.
        /// </summary>
        private bool showRejectReason = false;

        public List<TaskActivity> Activities { get; set; }

        /// <summary>
        /// Index into _reassignUsers of the picked user, or -1 for no choice. It is reset to -1
        /// whenever the list is replaced.
        /// </summary>
        private int _lastReassignSelected = -1;

        /// <summary>
        /// While this list has entries, the reassign header, picker and buttons show and the
        /// reassign link hides. An empty list gives the reverse.
        /// </summary>
        private List<KeyValue> _reassignUsers = new List<KeyValue>();

        public TaskDetailsPR()
        {
            Title = VirtualUI.T.TaskDetails;
        }

        /// <summary>
        /// The first parameter is unboxed as a Guid, so a missing or non-Guid argument throws here.
        /// </summary>
        protected override void InitialiseModel(object[] parameters)
        {
            // Parameters
            // 0 - Guid of task to load

            Model = Models.Task.Get((Guid)parameters[0]);
            Activities = TaskActivity.GetActivities(Model.Id);
        }
        
        protected override void InitialisePage()
        {
            base.InitialisePage();

            var p = Page;
            // Falls back to the Flag icon name when the task has none. Only overdue tasks get a
            // tint.
            p.TaskIcon.Set((Model.Icon ?? (SystemIcon.Flag.ToString())), iconTint: Model.IsOverdue ? VirtualUI.S.Color_Overdue : null);
            p.TaskName.Set(Model.Name, fontColor: (Model.IsOverdue ? VirtualUI.S.Color_Overdue : VirtualUI.S.Color_TextDark));
            p.TaskDescription.Set(Model.CompleteByText, fontColor: (Model.IsOverdue ? VirtualUI.S.Color_Overdue : VirtualUI.S.Color_TextDark));
            
            // Shows only while the task is Sent and must be claimed. ClaimResult moves the status
            // to Accepted or NotAvailable, which hides this header when it refreshes.
            p.ClaimHeader.Set(visibleFn: new Func<VVisualElement, bool>(e => Model.UserMustClaim && Model.Status == TaskStatus.Sent));
            p.Claim.Set(null, tapped: new Action(Claim));
            // Hidden for auto-complete tasks. Those are completed in ShowQuitDialog once every
            // activity is done.
            p.Complete.Set(null, visibleFn:new Func<VVisualElement, bool>(e => Model.AutoComplete == false), tapped: new Action(Complete));
            
            // The link shows only until a user list is loaded. Tapping it fetches that list.
            p.ReassignLink.Set(VirtualUI.T.ReassignTask + " ➲", visibleFn: new Func<VVisualElement, bool>(e => Model.UserCanReassign && ! _reassignUsers.HasValues()), tapped: new Action(ReassignLink));
            p.ReassignHeader.Set(visibleFn: new Func<VVisualElement, bool>(e => _reassignUsers.HasValues()));
            p.ReassignLabel.Set(VirtualUI.T.ReassignTo, visibleFn: new Func<VVisualElement, bool>(e => _reassignUsers.HasValues()));
            // Any stored index below -1 is passed on as -1, which means no selection.
            p.ReassignUsers.Set(selectedIndex: (_lastReassignSelected <= -1 ? -1 : _lastReassignSelected), visibleFn: new Func<VVisualElement, bool>(e => _reassignUsers.HasValues()), itemsFn: (v) =>
            {
                // Items are numbered from 0 in list order, so the picker index is also the
                // _reassignUsers index that CallReassignService reads.
                var items = new List<VPickerItem>();

                int idx = 0;

                if (_reassignUsers.HasValues())
                {
                    foreach (var ru in _reassignUsers)
                        items.Add(new VPickerItem() { Index = idx++, Text = ru.Val });
                }

                return items;
            }, selectionChanged: (idx, sel) =>
            {
                // A negative selection is ignored and the earlier choice is kept.
                if (sel > -1)
                {
                    _lastReassignSelected = sel;
                    Page.UpdateUI();
                }
            });
            p.ReassignCancel.Set(null, visibleFn: new Func<VVisualElement, bool>(e => _reassignUsers.HasValues()), tapped: new Action(ReassignCancel));
            p.ReassignApply.Set(null, visibleFn: new Func<VVisualElement, bool>(e => _reassignUsers.HasValues()), tapped: new Action(ReassignApply));

            // Shown only if the user may reject and the task is not yet Accepted or InProgress.
            p.AccepRejectHeader.Set(visibleFn: new Func<VVisualElement, bool>(e => Model.UserCanReject && !(Model.Status == TaskStatus.Accepted || Model.Status == TaskStatus.InProgress)));
            // Accept is hidden once a reason is typed; Reject stays while the reason box shows, for
            // the second tap of the two-step flow (see Reject).
            p.Accept.Set(null, visibleFn: new Func<VVisualElement, bool>(e => Model.StatusReason.IsNullOrEmpty()), tapped: new Action(Accept));
            p.Reject.Set(null, visibleFn: new Func<VVisualElement, bool>(e => Model.StatusReason.IsNullOrEmpty() || showRejectReason), tapped: new Action(Reject));
            // Writes the typed text straight into Model.StatusReason. Accept, Reject and their
            // visibility all read that value.
            p.RejectReason.Set(textChanged: text => Model.StatusReason = text, visibleFn: new Func<VVisualElement, bool>(e => showRejectReason));

            p.CompleteAt.Set(Model.CompleteAtText, visibleFn: new Func<VVisualElement, bool>(e => Model.CompleteAtText.HasValue()));
            // PerformWithin is in metres, since CanPerformWithin compares it with a distance in
            // metres. For imperial users it is shown after MeterToFoot.
            p.PerformWithin.Set(string.Format(VirtualUI.P.MeasurementType == MeasurementType.Imperial ? VirtualUI.T.PerformWithinImperial : VirtualUI.T.PerformWithinMetric, VirtualUI.P.MeasurementType == MeasurementType.Imperial ? Model.PerformWithin.MeterToFoot() : Model.PerformWithin), visibleFn: new Func<VVisualElement, bool>(e => Model.PerformWithin > 0));
            p.AdditionalInfo.Set(Model.AdditionalInfo, visibleFn: new Func<VVisualElement, bool>(e => Model.AdditionalInfo.HasValue()));

            p.NotesLabel.Set(VirtualUI.T.NotesAndComments, visibleFn: new Func<VVisualElement, bool>(e => Model.DisableNotes == false));
            p.Notes.Set(Model.UserNotes, textChanged: text => Model.UserNotes = text, visibleFn: new Func<VVisualElement, bool>(e => Model.DisableNotes == false));

            GenerateActivityLayouts();
        }

        // Button event handlers

        private void Complete()
        {
            // Refuses while any non-optional activity is incomplete. Otherwise it passes false, so
            // answering No in the dialog keeps the user on the page.
            if (Activities.Any(a => a.IsOptional == false && a.IsComplete == false))
                ShowAlert(VirtualUI.T.IncompleteRequiredActivity);
            else
                ShowQuitDialog(false);
        }

        private void Claim()
        {
            // The busy state is cleared in both ClaimResult and ClaimFail, including when building
            // the request throws.
            SetBusy(true, VirtualUI.T.ClaimBusy);

            try
            {
                var request = new TaskClaim()
                {
                    AccessKey = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id),
                    TaskId = Model.Id
                };

                var client = new JsonServiceClient()
                {
                    BaseUri = AppConfig.Settings.ApiServiceUrl,
                    Timeout = new TimeSpan(0, 0, 10)
                };

                client.PutAsync<TaskClaimResponse>("taskclaim", request, r => ClaimResult(r), (r, e) => ClaimFail(r, e));
            }
            catch (Exception ex)
            {
                ClaimFail(null, ex);
            }
        }

        private void ClaimResult(TaskClaimResponse r)
        {
            SetBusy(false);
            
            // A null response counts as a failure, but nothing is logged.
            if (r == null)
                ShowAlert(VirtualUI.T.ClaimFail);
            else
            {
                // An unsuccessful claim marks the task NotAvailable locally. The user then sees
                // the already-claimed error.
                Model.Status = r.Success ? TaskStatus.Accepted : TaskStatus.NotAvailable;
                Model.Update();

                AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
                {
                    DataSourceId = Synotec.Common.AppDataSource.TASKS_OPEN
                });

                TransferWorker.CheckForUpdates(null, false, true);
                Page.ClaimHeader.UpdateUI();

                if (r.Success)
                    ShowInfoMessage(VirtualUI.T.ClaimSuccess);
                else
                    ShowCriticalError(VirtualUI.T.ClaimedAlready, null);
            }
        }

        private void ClaimFail(TaskClaimResponse r, Exception e)
        {
            SetBusy(false);
            // Unlike ClaimResult, this leaves the model unchanged and only refreshes the claim
            // control.
            Page.Claim.UpdateUI();

            ShowAlert(VirtualUI.T.ClaimFail);
            AppConfig.Logger.Error(nameof(TaskDetailsPR) + "." + nameof(Claim), e);
        }

        
        /// <summary>
        /// Clears any earlier list and selection first, so CallReassignService sees the header
        /// hidden and asks for the user list instead of reassigning.
        /// </summary>
        private void ReassignLink()
        {
            _reassignUsers = new List<KeyValue>();
            _lastReassignSelected = -1;

            CallReassignService();
        }

        /// <summary>
        /// Emptying the list hides the picker and buttons and brings the reassign link back.
        /// </summary>
        private void ReassignCancel()
        {
            _reassignUsers = new List<KeyValue>();
            _lastReassignSelected = -1;
            Page.UpdateUI();
        }

        private void ReassignApply()
        {
            // Apply with nothing picked stops here and makes no server call.
            if (_lastReassignSelected < 0)
                ShowAlert("You must first select a person to receive this Task");
            else
                CallReassignService();
        }

        private void CallReassignService()
        {
            try
            {
                var request = new TaskReassign()
                {
                    AccessKey = ServiceAccess.MakeAccessKey(AppConfig.Provider.Id),
                    TaskId = Model.Id
                };

                // After ReassignLink the list is empty and the header hidden, so this is false and
                // the request fetches users. After picking index 2 and tapping Apply it is true,
                // and ReassignTo becomes the Guid in the Key of the third user.
                IsReassigning = Page.ReassignHeader.Visible && _lastReassignSelected > -1;

                if (IsReassigning)
                {
                    // Guid.Parse throws on a Key that is not a Guid. The catch below then routes
                    // the error to ReassignFail.
                    request.ReassignTo = Guid.Parse(_reassignUsers[_lastReassignSelected].Key);
                    // Notes typed on this page travel with the reassignment.
                    request.UserNotes = Model.UserNotes;
                    SetBusy(true, VirtualUI.T.ApplyingChanges);
                }
                else
                    SetBusy(true, VirtualUI.T.UserListBusy);

                var client = new JsonServiceClient()
                {
                    BaseUri = AppConfig.Settings.ApiServiceUrl,
                    Timeout = new TimeSpan(0, 0, 10)
                };

                client.PutAsync<TaskReassignResponse>("taskreassign", request, r => ReassignResult(r), (r, e) => ReassignFail(r, e));
            }
            catch (Exception ex)
            {
                ReassignFail(null, ex);
            }
        }

        private void ReassignResult(TaskReassignResponse r)
        {
            SetBusy(false);

            // A null response to a user-list request falls to the else branch and shows the
            // reassign failure alert.
            if (IsReassigning == false && r != null)
            {
                if (r.AvailableUsers.HasValues())
                {
                    _reassignUsers = r.AvailableUsers;
                    Page.UpdateUI();
                }
                else
                {
                    // With no users returned the list stays empty, so the link remains and no
                    // picker appears.
                    ShowAlert(AppStrings.Current.ReassignGroupEmptyFail);
                    Page.UpdateUI();
                }
            }
            else
            {
                if (r == null || r.Success == false)
                {
                    ShowAlert(VirtualUI.T.ReassignFail);
                    Page.UpdateUI();
                }
                else
                {
                    // A successful reassignment marks the task Rejected locally, syncs it and
                    // leaves the page.
                    Model.Status = TaskStatus.Rejected;
                    Model.Update();

                    AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
                    {
                        DataSourceId = Synotec.Common.AppDataSource.TASKS_OPEN
                    });

                    TransferWorker.CheckForUpdates(null, false, true);

                    ShowInfoMessage(VirtualUI.T.ReassignSuccess);
                    SetExit();
                }
            }
        }

        private void ReassignFail(TaskReassignResponse r, Exception e)
        {
            SetBusy(false);
            // Only the reassign header is refreshed. Any loaded list and selection are kept, so
            // the user can tap Apply again.
            Page.ReassignHeader.UpdateUI();

            ShowAlert(VirtualUI.T.ReassignFail);
            AppConfig.Logger.Error(nameof(TaskDetailsPR) + "." + nameof(ReassignLink), e);
        }

        private void Accept()
        {
            // Clearing a typed reject reason makes both Accept and Reject visible again after
            // UpdateUI.
            Model.StatusReason = string.Empty;
            Model.Status = TaskStatus.Accepted;
            Model.Update();

            Page.UpdateUI();

            AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
            {
                DataSourceId = Synotec.Common.AppDataSource.TASKS_OPEN
            });

            // Queues the change for upload. The worker is started only when it is not already
            // running.
            TransferScheduler.TaskUpdate(Model);

            if (TransferWorker.IsRunning == false)
            {
                TransferWorker.StartSilent();
            }
        }

        private void Reject()
        {
            // string.IsNullOrEmpty is used here, so a reason made only of spaces counts as given
            // and rejects the task.
            if (string.IsNullOrEmpty(Model.StatusReason))
            {
                showRejectReason = true;
                Page.UpdateUI();
                ShowInfoMessage(VirtualUI.T.RejectReasonFirst, 3000);
            }
            else
            {
                Model.Status = TaskStatus.Rejected;
                Model.Update();

                AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
                {
                    DataSourceId = Synotec.Common.AppDataSource.TASKS_OPEN
                });

                TransferScheduler.TaskUpdate(Model);

                if (TransferWorker.IsRunning == false)
                {
                    TransferWorker.StartSilent();
                }
                SetExit();
            }
        }

        // Misc methods

        private void GenerateActivityLayouts()
        {
            Page.Activities.Clear();

            // Each iteration captures its own index, so every row's handlers call ActivitySelected
            // with that row's position.
            foreach (var (activity, index) in Activities.Select((activity, index) => (activity, index)))
            {
                var row = new VTaskActivityRow();

                row.Icon.Set(activity.Icon, tapped: () => ActivitySelected(index));
                // Required activities are marked with a trailing " *".
                row.Details.Set((activity.IsOptional ? activity.Details : (activity.Details + " *")), tapped: () => ActivitySelected(index));
                row.Subtitle.Set(activity.Subtitle, fontColor: VirtualUI.S.Color_TextLight, tapped: () => ActivitySelected(index));
                // Checkbox changes go through ActivitySelected, which ends by setting the box back
                // to the activity's real IsComplete.
                row.CheckBox.Set(Activities[index].IsComplete, index, value => ActivitySelected(index));
                
                // Completed activities are locked unless they are instructions, which can be
                // toggled back and forth.
                if (activity.IsComplete && activity.ActivityType != TaskActivityType.Instruction)
                    row.CheckBox.Enabled = false;

                Page.Activities.Add(row);
            }
        }

        /// <summary>
        /// Position of the last tap, reused by HandleLocationCaptured to repeat the tap once the
        /// location is known.
        /// </summary>
        private int _lastPosition;

        /// <summary>
        /// Checks run in order: accept first, then claim first, then location. Each blocking branch
        /// resets the checkbox and does no work.
        /// </summary>
        public void ActivitySelected(int position)
        {
            _selectedActivity = Activities[position];
            _lastPosition = position;

            if (Model.Status == TaskStatus.Sent && Model.UserCanReject == true)
            {
                Page.Activities[position].CheckBox.IsChecked = _selectedActivity.IsComplete;
                ShowAlert(VirtualUI.T.AcceptFirst);
            }
            else if (Model.Status == TaskStatus.Sent && Model.UserMustClaim == true)
            {
                Page.Activities[position].CheckBox.IsChecked = _selectedActivity.IsComplete;
                ShowAlert(VirtualUI.T.ClaimRequired);
            }
            else if(Model.PerformWithin > 0 && Model.CompleteAtLat != 0 && Model.CompleteAtLon != 0 && CanPerformWithin() == false)
            {
                // Reached only when a distance limit and two non-zero target coordinates are set
                // and the last known position is not close enough. A fresh fix is requested and
                // HandleLocationCaptured decides what follows.
                Page.Activities[position].CheckBox.IsChecked = _selectedActivity.IsComplete;
                SetBusy(true, VirtualUI.T.CheckingLocation);
                AppConfig.Geo.CaptureLocation(HandleLocationCaptured, 30, 5);
            }
            else
            {
                // A start time more than a year in the past is treated as unset. The first allowed
                // activity tap therefore starts the task and marks it InProgress.
                if (Model.StartTime < CoreTime.UtcNow.AddYears(-1))
                {
                    Model.StartTime = CoreTime.UtcNow;
                    Model.Status = TaskStatus.InProgress;
                    Model.Update();

                    AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
                    {
                        DataSourceId = AppDataSource.TASKS_OPEN
                    });

                    TransferScheduler.TaskUpdate(Model);

                    if (TransferWorker.IsRunning == false)
                    {
                        TransferWorker.StartSilent();
                    }
                }

                if (_selectedActivity.ActivityType == TaskActivityType.Instruction)
                {
                    // Instructions flip on each tap and are saved at once.
                    _selectedActivity.IsComplete = !_selectedActivity.IsComplete;
                    _selectedActivity.Update();
                }
                else if (_selectedActivity.ActivityType == TaskActivityType.ReadDoc)
                {
                    // A non-empty result string is shown as an error. An empty one marks the
                    // document as read and complete.
                    AppConfig.Navigation.OpenDocAsync($"{_selectedActivity.RelatedId}", result =>
                    {
                        if (result.HasValue())
                            ShowAlert(result);
                        else
                        {
                            _selectedActivity.IsComplete = true;
                            _selectedActivity.Update();
                        }
                    });
                }
                else if (_selectedActivity.ActivityType == TaskActivityType.FillOutForm)
                {
                    // Completed form activities do nothing when tapped.
                    if (_selectedActivity.IsComplete == false)
                    {
                        // Item1 is the count of files still to download and Item2 the total. Any
                        // remaining files lead to the confirm dialog instead of opening the form.
                        var t = _selectedActivity.GetFileDownloadStats();

                        int remainingFilesCount = t.Item1;
                        int totalFilesCount = t.Item2;

                        if (remainingFilesCount > 0)
                            ShowConfirmMissingFilesDialog(remainingFilesCount, totalFilesCount);
                        else
                            OpenFormEntry();
                    }
                }
            }

            // Keeps the checkbox in step with the activity's real state, whatever branch ran.
            Page.Activities[position].CheckBox.IsChecked = _selectedActivity.IsComplete;
        }

        public void ShowConfirmMissingFilesDialog(int remaining, int total)
        {
            Page.Dialog.Title = string.Format(VirtualUI.T.FilesToDownloadTitle);
            Page.Dialog.Message = string.Format(VirtualUI.T.FilesToDownloadConfirm, remaining, total);

            Page.Dialog.Option1 = VirtualUI.T.Yes;
            Page.Dialog.Option2 = VirtualUI.T.No;
            Page.Dialog.Option3 = null;
            Page.Dialog.OptionSelected = option =>
            {
                // Option 0 (Yes) opens the form despite the missing files. Any other option just
                // redraws the activity rows.
                if (option == 0)
                    OpenFormEntry();
                else
                    Page.Activities.UpdateUI();
            };

            Page.Dialog.Show();
        }

        public void OpenFormEntry()
        {
            // The form screen is looked up by RelatedId, and navigation passes OutcomeId along
            // with it.
            var screen = Screen.Get<FormScreen>(_selectedActivity.RelatedId);

            if (screen == null)
                ShowAlert(VirtualUI.T.ScreenNotAvailable);
            else
                AppConfig.Navigation.Navigate(AppView.Form, _selectedActivity.OutcomeId, screen);
        }

        /// <summary>
        /// No known position returns false. DistanceTo gives kilometres, which are scaled to
        /// metres, and the limit is strict. For example, 0.12 km becomes 120 m, which passes a 150
        /// m limit, while exactly 150 m fails.
        /// </summary>
        private bool CanPerformWithin()
        {
            var pos = AppConfig.Geo.LastPosition;

            if (pos != null)
            {
                var km = GeoUtils.DistanceTo(new GeoPosition
                {
                    Latitude = Model.CompleteAtLat,
                    Longitude = Model.CompleteAtLon
                }, pos);

                var metres = km * 1000;

                return metres < Model.PerformWithin;
            }

            return false;
        }

        /// <summary>
        /// The captured position argument is not used; CanPerformWithin reads LastPosition again.
        /// If the user is still too far away, the PerformWithin text is shown as the alert.
        /// </summary>
        private void HandleLocationCaptured(GeoPosition obj)
        {
            SetBusy(false);

            if (CanPerformWithin())
                ActivitySelected(_lastPosition);
            else
                ShowAlert(Page.PerformWithin.Text);
        }

        protected override void SetNavBar()
        {
            base.SetNavBar();

            Page.NavBar.LeftBtn0.Visible = true;
            Page.NavBar.LeftBtn0.Icon = null;
            Page.NavBar.LeftBtn0.Text = VirtualUI.T.Done;
            // Done goes through ShowQuitDialog with its default shouldExit of true, so answering
            // No still leaves the page.
            Page.NavBar.LeftBtn0.Tapped = () => ShowQuitDialog();
            ScreenDesignUtils.ApplyDesignStyle(Page.NavBar.LeftBtn0, VirtualUI.P.Config.NavStyle, 0);

            // The map button shows when either coordinate is non-zero, which is looser than the
            // both-non-zero test in ActivitySelected.
            Page.NavBar.RightBtn0.Visible = Model.CompleteAtLat != 0 || Model.CompleteAtLon != 0;
            Page.NavBar.RightBtn0.Text = VirtualUI.T.Map;

            ScreenDesignUtils.ApplyDesignStyle(Page.NavBar.RightBtn0, VirtualUI.P.Config.NavStyle, 0);

            Page.NavBar.RightBtn0.Tapped = () =>
            {
                var positions = new List<GeoPosition>
                {
                    new GeoPosition()
                    {
                        Latitude = Model.CompleteAtLat,
                        Longitude = Model.CompleteAtLon,
                        Title = Model.CompleteAtText,
                        Subtitle = Model.CompleteByText
                    }
                };

                AppConfig.Navigation.Navigate(AppView.MapDisplay, positions, Model.Name, true);
            };


            // Hidden when Files is null as well as when it is empty.
            Page.NavBar.RightBtn1.Visible = Model.Files?.HasValues() == true;
            Page.NavBar.RightBtn1.Text = VirtualUI.T.Files;

            ScreenDesignUtils.ApplyDesignStyle(Page.NavBar.RightBtn1, VirtualUI.P.Config.NavStyle, 0);

            Page.NavBar.RightBtn1.Tapped = () =>
            {
                AppConfig.Navigation.Navigate(AppView.TaskFiles, Model);
            };
        }

        public override void OnResume()
        {
            base.OnResume();

            // refresh model, keeping the notes typed on this page
            var notes = Model.UserNotes;
            // Reloads the task from the store, since a form or files page may have changed it, and
            // puts back the notes typed here.
            Model = Models.Task.Get(Model.Id);
            Model.UserNotes = notes;

            // An auto-complete task that finished elsewhere shows a message and queues a return to
            // the previous page.
            if (Model.AutoComplete && Model.Status == TaskStatus.Completed)
            {
                ShowInfoMessage(VirtualUI.T.AutoCompleteTask, 3000);
                AppConfig.Navigation.QueueGoBack();
            }
            else
            {
                // refresh activities
                Activities = TaskActivity.GetActivities(Model.Id);
                GenerateActivityLayouts();

                Page.UpdateUI();
            }
        }

        public void ShowQuitDialog(bool shouldExit = true)
        {
            // The reject reason is cleared and saved before any of the exit paths below.
            Model.StatusReason = string.Empty;
           Model.Update();

            // leave without completing the task while a required activity is incomplete
            var incompleteActivity = Activities.FirstOrDefault(a => a.IsComplete == false && a.IsOptional == false);
            // With a required activity still incomplete, the page exits at once without asking to
            // complete.
            if (incompleteActivity != null)
            {
                SetExit();
                return;
            }
            // auto complete task if all activities are completed
            if (Model.AutoComplete)
            {
                // Optional activities count here too. Only when every activity is done does an
                // auto-complete task complete and exit without the dialog.
                var hNotCompletedActivity = Activities.Any(a => a.IsComplete == false);
                if (hNotCompletedActivity==false)
                {
                    CompleteTask();
                    SetExit();
                    return;
                }
            }

            Page.Dialog.Title = VirtualUI.T.CompleteTask;
            Page.Dialog.Message = null;

            Page.Dialog.Option1 = VirtualUI.T.Yes;
            Page.Dialog.Option2 = VirtualUI.T.No;
            Page.Dialog.Option3 = null;
            Page.Dialog.OptionSelected = option =>
            {
                if (option == 0)
                {
                    CompleteTask();
                    SetExit();
                }
                else
                {
                    // Answering No leaves the page only when shouldExit is true. The Complete
                    // button passes false, so the user stays on the page.
                    if (shouldExit)
                    {
                        SetExit();
                    }
                }
            };

            Page.Dialog.Show();
        }

        void CompleteTask()
        {
            // Completes the task, then follows the same publish, queue and start-worker steps as
            // the other status changes.
            Model.CompleteTask();

            AppConfig.MessengerHub.Publish(new DSUpdateEndMessage()
            {
                DataSourceId = AppDataSource.TASKS_OPEN
            });

            TransferScheduler.TaskUpdate(Model);

            if (TransferWorker.IsRunning == false)
            {
                TransferWorker.StartSilent();
            }

        }
    }
}
