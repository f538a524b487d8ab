/*
 * Saves a filled-in form instance to disk and, when it is marked complete, turns it into a
 * submission. SaveForm takes the entry, controller and screen model from an IFormSaveSource and
 * serializes the instance through FormAnswerVisitor. As a side effect of serialization, the
 * visitor collects history answers, referenced media names, data-source row bindings and
 * global-value bindings. ExportInstance writes the instance XML and entry metadata. On completion,
 * SendSubmission writes the submission XML, updates the linked task, history and globals, and
 * ProcessDataSourceBindings writes bound rows into data sources. References are cleared by Dispose
 * only after both of those steps have set their flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.Web;
using Synotec.Mobile.Models;
using Synotec.Mobile.Presenters;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Data.Helper;
using NRosa.Core.Model.Instance;
using NRosa.Form.Api;
using NRosa.Model.Xform;
using NRosa.Xform.Util;
using ODKCollect.Logic;
using ServiceStack;
using ServiceStack.Text;

namespace Synotec.Mobile.Workers
{
    /// <summary>
    /// One-shot worker whose fields are filled by SaveForm and read by every later step, so
    /// SendSubmission and ProcessDataSourceBindings assume SaveForm has already run on the same
    /// instance.
    /// </summary>
    public class FormSaveToDisk : IDisposable
    {
        /// <summary>
        /// SaveForm returns either SAVED or SAVE_ERROR; the other codes share the same numeric
        /// range.
        /// </summary>
        public const int SAVED = 500;
        public const int SAVE_ERROR = 501;
        public const int VALIDATE_ERROR = 502;
        public const int VALIDATED = 503;

        /// <summary>
        /// Captured from the save source at the start of SaveForm and set to null by Dispose once
        /// both completion flags are true.
        /// </summary>
        IFormSaveSource _pr;
        FormEntry _entry;
        FormController _fc;
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Set by SendSubmission and ProcessDataSourceBindings respectively; Dispose checks both
        /// before releasing the captured references.
        /// </summary>
        public bool _transferSent, _dsBindingsProcessed;

        /// <summary>
        /// Any exception from the export or submission chain is logged and reported as SAVE_ERROR
        /// instead of propagating, and the drafts refresh message is published whether or not the
        /// save succeeded.
        /// </summary>
        public int SaveForm(IFormSaveSource pr, bool markComplete)
        {
            _pr = pr;
            _entry = pr.FormEntry;
            _fc = pr.FormController;
            // Runs outside the try, so a failure here reaches the caller directly and no drafts
            // message is published.
            _fc.PostProcessInstance();

            int response = 0;
            try
            {
                ExportInstance(markComplete);
                response = SAVED;
            }
            catch (Exception e)
            {
                AppConfig.Logger.Error(e, null, true);
                response = SAVE_ERROR;
            }

            AppConfig.MessengerHub.Publish(new DSUpdateEndMessage { DataSourceId = AppDataSource.ENTRY_DRAFTS });
            return response;
        }

        /// <summary>
        /// Writes the instance XML and entry metadata first; a draft (markCompleted false) stops
        /// after the entry is saved, while a completed save also prunes media, refreshes remembered
        /// answers and then calls SendSubmission.
        /// </summary>
        void ExportInstance(bool markCompleted)
        {
            //Export
            string submissionOutput = null;
            FormAnswerVisitor visitor = null;
            // Created even when history is not kept, because the visitor fills its answers and
            // display title while serializing.
            HistoryEntry hist = HistoryEntry.New(_pr.Model);
            try
            {
                visitor = new FormAnswerVisitor(hist, _fc, _pr.Model.Config.HistoryDataName);
                // Serializing the instance visits every node through FormAnswerVisitor, so after
                // this call visitor.FileNames, BoundDSs, BoundGlobals and hist.Answers are
                // populated.
                submissionOutput = _fc.GetSubmissionXml(visitor);
                AppConfig.FileSystem.FileWriteText(_entry.InstanceXmlPath, submissionOutput, AppConfig.UseEncryption);

                // Set only after the XML write succeeds, so a failed write leaves the previous
                // saved time in the entry.
                _entry.SavedDateTime = CoreTime.UtcNow;
                // An empty title from the visitor keeps the entry's existing title.
                if (!string.IsNullOrEmpty(hist.DisplayTitle))
                    _entry.DisplayTitle = hist.DisplayTitle;

                if (_pr.Model.Config.LogUserLocation && AppConfig.Geo.LastPosition != null)
                {
                    _entry.Latitude = AppConfig.Geo.LastPosition.Latitude;
                    _entry.Longitude = AppConfig.Geo.LastPosition.Longitude;
                }

                _entry.Save();

                if (!markCompleted)
                    return;

                // Passes the media names the visitor found in answers, so only files still
                // referenced by the completed instance are kept.
                FormEntry.DeleteIrrelevantMediaFiles(_entry.Id, visitor.FileNames);

                // Compared with true so that a null setting counts as off; the remembered instance
                // is deleted first and then replaced by a copy of this one.
                if (AppConfig.User.RememberAnswers == true)
                {
                    var fs = AppConfig.FileSystem;
                    if (fs.FileExists(_pr.Model.RememberedInstanceXmlPath))
                        fs.FileDelete(_pr.Model.RememberedInstanceXmlPath);
                    fs.FileCopy(_entry.InstanceXmlPath, _pr.Model.RememberedInstanceXmlPath);

                    var allFiles = FormEntry.GetFileList(_entry.Id);
                    // The remembered files directory is rebuilt only when the entry has files;
                    // with none, the previously remembered files are left in place.
                    if (allFiles.Count > 0)
                    {
                        fs.DirectoryDelete(_pr.Model.RememberedFilesDirectoryPath);
                        fs.DirectoryCreate(_pr.Model.RememberedFilesDirectoryPath);
                        foreach (var f in allFiles)
                        {
                            var fileName = Path.Combine(_entry.DataDirectory, f);
                            var copyToFile = Path.Combine(_pr.Model.RememberedFilesDirectoryPath, f);
                            fs.FileCopy(fileName, copyToFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Attaches the produced XML to the exception so the logged error carries the
                // instance contents.
                if (!string.IsNullOrEmpty(submissionOutput))
                    ex.Data["InstanceXml"] = submissionOutput;

                AppConfig.Logger.Error(ex, null, true);

                // Was it worth trying to transmit?
                if (!markCompleted || string.IsNullOrEmpty(submissionOutput) || ex is IOException)
                {
                    throw;
                }
            }

            //Send Submission
            SendSubmission(submissionOutput, visitor, hist);
        }

        /// <summary>
        /// Marks the entry complete and writes the submission file, then updates the task, history,
        /// globals and data sources. On any failure it restores the entry's completion state,
        /// reopens the task activity, deletes the history entry and rethrows. Upload is queued only
        /// after all of this has succeeded.
        /// </summary>
        public void SendSubmission(string submissionXml, FormAnswerVisitor visitor, HistoryEntry hist)
        { 
            // Kept so the catch block can restore the entry's completion state if any later step
            // throws.
            DateTime originalCompleteTime = _entry.CompleteTime;
            bool wasComplete = _entry.IsComplete;
            try
            {
                _entry.CompleteTime = CoreTime.UtcNow;
                _entry.IsComplete = true;
                // Saved before the submission file is written, which is why the rollback below
                // saves the entry again.
                _entry.Save();

                AppConfig.FileSystem.FileWriteText(_entry.SubmissionXmlPath, submissionXml, AppConfig.UseEncryption);

                if (_entry.TaskId != Guid.Empty)
                {
                    // The activity is located by task id and the entry's sequence number and
                    // receives the completion time and this entry as its outcome.
                    var activity = TaskActivity.Get(_entry.TaskId, _entry.ActivitySeqNo);
                    if (activity != null)
                    {
                        activity.CompleteTime = _entry.CompleteTime;
                        activity.OutcomeId = _entry.Id;
                        activity.Update();
                    }

                    var task = Task.Get(_entry.TaskId);
                    var activities = TaskActivity.GetActivities(_entry.TaskId);

                    // All returns true for an empty list, so an auto-complete task with no
                    // activities is completed here too.
                    if (task?.AutoComplete == true && activities != null)
                    {
                        if (activities.All((a) => { return a.IsComplete; }))
                        {
                            task.CompleteTask();
                            AppConfig.MessengerHub.Publish(new DSUpdateEndMessage { DataSourceId = AppDataSource.TASKS_OPEN });
                            TransferScheduler.TaskUpdate(task);
                            // Completing the task also refreshes open-task lists and schedules the
                            // task update for transfer.
                            TransferWorker.CheckForUpdates(null, false, true);
                        }
                    }
                }

                // The visitor has already filled hist.Answers, so this only persists it, using the
                // configured history day count.
                if (_pr.Model.Config.CanKeepHistory)
                    hist.Save(_entry, _pr.Model.Config.HistoryDays);

                // The raw answer is stored in preference to its display text; binds that share a
                // key overwrite each other, so the last one wins.
                if (visitor.BoundGlobals.Count > 0)
                {
                    foreach (var gb in visitor.BoundGlobals)
                    {
                        AppConfig.GlobalValues[gb.Key] = gb.Answer.RawValue ?? gb.Answer.Value;
                    }

                    AppConfig.GlobalValues.Save();
                }

                if (visitor.BoundDSs.Count > 0)
                {
                    ProcessDataSourceBindings(visitor.BoundDSs);
                }

            }
            catch (Exception ex)
            {
                // Task completion, saved global values and data-source rows already written before
                // the failure are not reverted by this block.
                ex.Data["SubmissionXml"] = submissionXml;
                AppConfig.Logger.Error(ex, null, true);

                _entry.CompleteTime = originalCompleteTime;
                _entry.IsComplete = wasComplete;
                _entry.Save();

                if (_entry.TaskId != Guid.Empty)
                {
                    var activity = TaskActivity.Get(_entry.TaskId, _entry.ActivitySeqNo);
                    if (activity != null)
                    {
                        // The activity is set to incomplete regardless of its state before this
                        // submission.
                        activity.IsComplete = false;
                        activity.OutcomeId = _entry.Id;
                        activity.Update();
                    }
                }

                hist.Delete();

                throw;
            }

            // With NoUpload the entry is still marked as sent for Dispose, but nothing is queued
            // for transfer.
            if (!_pr.Model.Config.NoUpload)
            {
                TransferScheduler.EntryUpload(_entry);
                TransferWorker.CheckForUpdates();
            }
            _transferSent = true;
            Dispose();
        }

        /// <summary>
        /// Runs in two passes over the binds grouped by data-source id. The first pass drops
        /// invalid groups and collects start messages, which are published before any rows change.
        /// The second pass applies upserts and deletes under the data source's lock and publishes
        /// one end message per group.
        /// </summary>
        public void ProcessDataSourceBindings(List<DSBind> dsBinds)
        {
            // Returns without setting _dsBindingsProcessed, so Dispose then leaves the references
            // in place.
            if (AppConfig.WebForm != null)
                return;

            List<DSUpdateStartMessage> messages = new List<DSUpdateStartMessage>();
            // Only each group's first bind is checked and cleared here. Other binds with the same
            // id keep it and still reach the second pass, which fetches the data source again.
            foreach (var grp in dsBinds.GroupBy((d) => d.Id))
            {
                DSBind firstBind = grp.First();

                try
                {
                    var cols = firstBind.ColumnBinds;
                    if (cols == null || cols.Count == 0)
                    {
                        firstBind.Id = Guid.Empty;
                        continue;
                    }

                    var ds = DataSource.Get(firstBind.Id);
                    if (ds == null)
                    {
                        firstBind.Id = Guid.Empty;
                        continue;
                    }

                    messages.Add(new DSUpdateStartMessage { DataSourceId = firstBind.Id });
                }
                catch (Exception ex)
                {
                    // A failure while validating publishes an end message carrying the error, then
                    // aborts the whole method; SendSubmission catches this and rolls the
                    // submission back.
                    AppConfig.MessengerHub.Publish(new DSUpdateEndMessage { DataSourceId = firstBind.Id, ErrorMessage = ex.Message });
                    throw;
                }
            }

            foreach (var message in messages)
                AppConfig.MessengerHub.Publish(message);

            // Binds whose id was cleared in the first pass are filtered out here.
            foreach (var grp in dsBinds.Where((d) => d.Id != Guid.Empty).GroupBy((d) => d.Id))
            {
                var groupDSId = grp.Key;
                var endMessage = new DSUpdateEndMessage { DataSourceId = groupDSId };
                try
                {
                    var ds = DataSource.Get(groupDSId);
                    if (ds == null)
                        continue;

                    // The data source's lock covers loading, changing and writing the rows, so no
                    // other writer using the same lock object sees a half-applied form.
                    lock (ds.GetLockObj())
                    {
                        var allColumnIndexes = ds.AllColumnIndexes;
                        // Starts as every column; updates to existing rows narrow it to their
                        // bound columns.
                        var saveToDiskColumns = allColumnIndexes;

                        bool isNew = false;
                        ds.LoadRows(allColumnIndexes);
                        // Starts at -1 so the first bind in the group counts as 0. Skipped binds
                        // still advance it, which affects the suffix of generated row ids.
                        int rowCounter = -1;
                        bool changed = false;

                        foreach (var dsBind in grp.OrderBy((g) => g.BindType))
                        {
                            rowCounter++;
                            RowData row = null;

                            // For provider 41567, binds without a row id are skipped, so no new
                            // rows are created.
                            if (AppConfig.Provider.Id == 41567 && string.IsNullOrEmpty(dsBind.BoundRowId))
                            {
                                continue;
                            }

                            // An empty or "0" row id means the bind creates a row; any other id
                            // must match an existing row's Value() or the bind is skipped.
                            bool isNewRow = string.IsNullOrEmpty(dsBind.BoundRowId) || dsBind.BoundRowId == "0";
                            if (!isNewRow)
                            {
                                row = ds.Rows.FirstOrDefault((c) => { return c.Value() == dsBind.BoundRowId; });
                                if (row == null) //No longer exists, can be deleted separately.
                                    continue;
                            }

                            var colBinds = dsBind.ColumnBinds;
                            if (dsBind.BindType == FormElementBindType.Upsert)
                            {
                                if (isNewRow)
                                {
                                    // A new row has one empty cell per header, and column 0 holds
                                    // the lower-cased entry id. The bind at counter 2 gets "<entry
                                    // id>-2" while the first gets the bare id, so one form can add
                                    // several rows.
                                    row = new RowData();
                                    row.Data = new List<string>(ds.Headers.Count);
                                    for (int i = 0; i < ds.Headers.Count; i++)
                                    {
                                        row.Data.Add(string.Empty);
                                    }

                                    row.Data[0] = _entry.Id.ToString().ToLowerSafe();
                                    if (rowCounter > 0) //For uploading multiple new records in one form.
                                        row.Data[0] += "-" + rowCounter.ToString();

                                    ds.Rows.Add(row);
                                    isNew = true;
                                }
                                else
                                {
                                    // Each update to an existing row replaces the list with its
                                    // own column indexes, so with several updated rows the last
                                    // one decides, unless isNew forces all columns below.
                                    saveToDiskColumns = colBinds.Select((c) => c.ColumnIndex).ToList();
                                }

                                foreach (var colBind in colBinds)
                                {
                                    // The raw answer is preferred over display text, and a missing
                                    // answer yields null.
                                    string value = colBind.Answer?.RawValue ?? colBind.Answer?.Value;
                                    // An empty key column stops writing the rest of this bind's
                                    // columns. A new row created above keeps its generated id in
                                    // column 0.
                                    if (colBind.ColumnIndex == 0 && !value.HasValue())
                                        break;
                                    // Column indexes outside the row are logged and skipped
                                    // instead of throwing.
                                    if (row.Data.Count > colBind.ColumnIndex && colBind.ColumnIndex >= 0)
                                    {
                                        // For file answers the cell stores the entry's download
                                        // URL, and the local file is registered in the loader
                                        // cache under that URL.
                                        if (colBind.Answer.IsFileAnswer() && value.HasValue())
                                        {
                                            var downloadUrl = FormEntry.GetFileUrl(_entry.Id, value);
                                            FileLoader.AddToCache(downloadUrl, FormEntry.GetFilePath(_entry.Id, value));
                                            value = downloadUrl;
                                        }

                                        row.Data[colBind.ColumnIndex] = value;
                                        changed = true;
                                    }
                                    else
                                    {
                                        AppConfig.Logger.Error($"Entry: {_entry.Id}, DS: {ds.Id}, Col {colBind.ColumnIndex} not found", null, false);
                                        continue;
                                    }
                                }
                            }
                            else if (dsBind.BindType == FormElementBindType.Delete)
                            {
                                // A delete bind with no existing row, such as one with an empty
                                // row id, does nothing.
                                if (row == null)
                                    continue;

                                ds.Rows.Remove(row);
                                // Marking isNew makes the whole data source be written with all
                                // columns, since a row was removed.
                                isNew = changed = true;
                            }
                        }

                        // Nothing is written unless a cell was assigned or a row removed.
                        if (changed)
                        {
                            if (isNew)
                                saveToDiskColumns = allColumnIndexes;
                            ds.ShardRowsToDisk(ds.Rows, columnsToSave: saveToDiskColumns);
                        }
                    }

                    // DataSourceChanged is set after the lock block whether or not anything was
                    // written.
                    endMessage.DataSourceChanged = true;
                    AppConfig.MessengerHub.Publish(endMessage);
                }
                catch (Exception ex)
                {
                    // Errors in this pass are reported through the end message and are not
                    // rethrown, so the remaining groups are still processed.
                    endMessage.ErrorMessage = ex.Message.StripSynotecMentions();
                    AppConfig.MessengerHub.Publish(endMessage);
                }
            }
            _dsBindingsProcessed = true;
            Dispose();
        }

        /// <summary>
        /// Called at the end of both SendSubmission and ProcessDataSourceBindings; only the call
        /// that finds both flags true clears the references, and every other call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_transferSent || !_dsBindingsProcessed)
                return;

            _fc = null;
            _pr = null;
            _entry = null;
        }
    }

    /// <summary>
    /// Hooks per-node serialization to build history answers and to collect media names,
    /// data-source binds and global binds from the instance node attributes.
    /// </summary>
    public class FormAnswerVisitor : XFormSerializingVisitor
    {
        /// <summary>
        /// Only the first catch records FailNode. Because nested serialization goes through
        /// SerializeNode, the innermost failing node is caught first and named, and the enclosing
        /// nodes only rethrow.
        /// </summary>
        bool loggedFailNode = false;

        public FormAnswerVisitor(HistoryEntry hist, FormController fc, string titleDataName)
        {
            this.Controller = fc;
            this.TitleDataName = titleDataName;
            this.HistoryEntry = hist;
            // hist may be null, in which case no answers or title are recorded.
            if(hist != null)
                this.HistoryEntry.Answers = new List<FormAnswer>();
            
            this.BoundDSs = new List<DSBind>();
            this.BoundGlobals = new List<GlobalValBind>();
            this.FileNames = new List<string>();
        }

        public List<string> FileNames { get; private set; }
        public HistoryEntry HistoryEntry { get; private set; }
        public string TitleDataName { get; private set; }
        public FormController Controller { get; private set; }
        public List<DSBind> BoundDSs { get; set; }
        public List<GlobalValBind> BoundGlobals { get; set; }

        public override XElement SerializeNode(TreeElement instanceNode)
        {
            try
            { 
                return ProcessNode(instanceNode);
            }
            catch(Exception ex)
            {
                if(!loggedFailNode && instanceNode != null)
                {
                    ex.Data["FailNode"] = instanceNode.Name;
                    loggedFailNode = true;
                }

                // At the node named "data", the whole tree is attached as JSON. If that dump
                // fails, the dump error is attached instead, so the original exception is still
                // rethrown.
                if(instanceNode != null && instanceNode.Name == "data")
                {
                    try
                    {
                        ex.Data["Instance"] = JsonSerializer.SerializeToString(instanceNode);
                    }
                    catch (Exception serex)
                    {
                        ex.Data["Instance"] = "Failed to dump instance tree: " + serex.Message + "\n" + serex.StackTrace;
                    }
                }

                throw;
            }
        }

        XElement ProcessNode(TreeElement instanceNode)
        {
            // The element is produced by the base serializer, and everything after this only
            // gathers side data; the returned element is not changed.
            var valNode = base.SerializeNode(instanceNode);

            var value = instanceNode.GetValue();
            // RawValue keeps the serialized answer for storage and binds, while Value holds
            // display text, or empty when there is no value.
            var answer = new FormAnswer()
            {
                RawValue = XFormAnswerDataSerializer.SerializeAnswerData(value),
                Name = instanceNode.Name,
                Value = value?.GetDisplayText() ?? string.Empty,
                Type = FormElementType.Text
            };

            //Only save it if it has a value
            if (instanceNode.GetValue() != null)
            {
                // Looks up the form element by bind reference names. Nodes without a matching
                // element still get their title and bindings handled below, but no history answer.
                FormElementBase formElement = FindElement(Controller.FormDef, instanceNode.GetRef());

                //Ignore data types and other unaccounted for supplements.
                if (formElement != null)
                { 
                    if (formElement is QuestionDef qDef)
                    {
                        var qVal = value?.UnPack();

                        switch (qDef.ControlType)
                        {
                            // Each media control adds its value to FileNames without duplicates.
                            // This is the list ExportInstance uses to decide which media files to
                            // keep.
                            case Constants.CONTROL_IMAGE_CHOOSE:

                                answer.Type = FormElementType.Image;
                                var id = qVal as string;
                                if(id.HasValue())
                                {
                                    //This is to still support the old custom image answer system
                                    if (id.Contains("|"))
                                        id = id.Split('|')[0];
                                    FileNames.AddIfNotExists(id);
                                }
                                break;

                            case Constants.CONTROL_AUDIO_CAPTURE:

                                answer.Type = FormElementType.Audio;
                                var aVal = qVal as string;
                                if (aVal.HasValue())
                                    FileNames.AddIfNotExists(aVal);
                                break;

                            case Constants.CONTROL_VIDEO_CAPTURE:

                                answer.Type = FormElementType.Video;
                                var vVal = qVal as string;
                                if (vVal.HasValue())
                                    FileNames.AddIfNotExists(vVal);
                                break;

                            case Constants.CONTROL_FILE_CHOOSE:

                                answer.Type = FormElementType.File;
                                var fVal = qVal as string;
                                if (fVal.HasValue())
                                    FileNames.AddIfNotExists(fVal);
                                break;

                            case Constants.CONTROL_INPUT:
                            case Constants.CONTROL_SELECT_ONE:
                            case Constants.CONTROL_SELECT_MULTI:

                                var appearanceAttr = qDef.AppearanceAttr;
                                // A "task|" appearance turns the value into a task answer showing
                                // the third pipe-separated part. For example, "1|2|3" becomes "3",
                                // and a value with fewer than three parts becomes empty.
                                if (appearanceAttr != null && appearanceAttr.StartsWithIgnoreCase("task|"))
                                {
                                    answer.Type = FormElementType.FormTask;
                                    var taskVal = answer.Value.Split('|');
                                    if(taskVal.Length > 2)
                                        answer.Value = taskVal[2];
                                    else
                                        answer.Value = string.Empty;
                                }
                                else
                                {
                                    answer.Type = HistoryEntry.NRosaElementMap[instanceNode.DataType];
                                }

                                break;
                        }

                        // The display value of a single choice comes from the data source's title
                        // text when the question has one, or from the choice's own label
                        // otherwise.
                        if (answer.Type == FormElementType.SelectOne)
                        {
                            var selVal = value?.Value as Selection;
                            if (selVal != null && selVal.choice != null)
                            {
                                if (qDef.DataSource != null)
                                {
                                    answer.Value = 
                                        qDef.DataSource.GetTextForDisplayAt(selVal.choice, RowDisplayPosition.Title);
                                }
                                else
                                {
                                    answer.Value = selVal.choice.GetRawDisplayText(Controller.FormDef);
                                }
                            }
                        }

                        var caption = new FormEntryCaption();
                        caption.SetForm(Controller.FormDef);
                        caption.SetElement(formElement);
                        // The question text is resolved against the node's own reference, so
                        // repeated questions get their instance-specific caption.
                        answer.QuestionText = caption.GetQuestionText(formElement.TextID, instanceNode.GetRef());
                    }
                    else if(instanceNode.DataType == Constants.DATATYPE_NULL)
                    {
                        // this is a group, not in the history views by default, but we want to know about repeats. Let's add them:
                        var group = FormDef.FindGroupByRef(instanceNode.GetRef(), Controller.FormDef);
                        // Groups and repeats are recorded as answers only when the group
                        // definition is found.
                        if (group != null)
                        {
                            answer.QuestionText = this.GetGroupText(group);
                            answer.Type = instanceNode.Repeatable ? FormElementType.RepeatGroup : FormElementType.Group;
                        }
                    }

                    if (HistoryEntry != null)
                    {
                        HistoryEntry.Answers.Add(answer);
                        if(answer.Name == TitleDataName)
                        {
                            HistoryEntry.DisplayTitle = answer.Value;
                        }
                    }
                }

                // Also sets the title for nodes that have a value but no matching form element,
                // which never reach the block above.
                if (HistoryEntry != null && answer.Name == TitleDataName)
                {
                    HistoryEntry.DisplayTitle = answer.Value;
                }
            }

            var qRef = FormDef.FindQuestionByRef(instanceNode.GetRef(), Controller.FormDef, true);
            var appAttr = qRef?.AppearanceAttr;
            // Tables and galleries create their own row binds, so their slistid attribute is
            // ignored here.
            var isTabGrid = appAttr == "table" || appAttr == "gallery";

            var slistIdNode = instanceNode.GetAttribute(null, "slistid");
            if (slistIdNode != null && !isTabGrid) //Table already handles its own slistitem
            {
                var slistBindTypeNode = instanceNode.GetAttribute(null, "slistbindtype");
                if(slistBindTypeNode != null)
                {
                    var bindtype = slistBindTypeNode.GetValue().Value as string;
                    Guid dsID = Guid.Empty;
                    // A "None" bind type or an id that is not a GUID adds no bind. An unknown
                    // bind-type name makes Enum.Parse throw, which fails serialization.
                    if(bindtype != "None" && Guid.TryParse(slistIdNode.GetValue().Value as string, out dsID))
                    {
                        // The key node's raw answer becomes the row id. ProcessDataSourceBindings
                        // treats empty or "0" as a new row.
                        BoundDSs.Add(new DSBind 
                        { 
                            Id = dsID, 
                            BindType = (FormElementBindType)Enum.Parse(typeof(FormElementBindType), bindtype),
                            BoundRowId = answer.RawValue,
                            ColumnBinds = new List<DSColumnBind>(),
                            KeyDataName = answer.Name
                        });
                    }
                }
            }

            var colBindNode = instanceNode.GetAttribute(null, "slistbind");
            if (colBindNode != null && valNode != null)
            {
                DSBind dsBind = null;
                // The attribute is expected in the form "<data source id>|<column index>". A
                // missing or non-integer second part makes this node throw.
                var binds = (colBindNode.GetValue().Value as string).Split('|');
                Guid dsId = Guid.Empty;
                if (Guid.TryParse(binds[0], out dsId))
                {
                    var keyNode = instanceNode.GetAttribute(null, "dsfieldbind");
                    if (keyNode != null)
                    {
                        var dsField = keyNode.GetValue().Value as string;
                        // Column binds attach to the most recent matching DSBind, so the key node
                        // carrying slistid must be visited before its column nodes. dsfieldbind
                        // picks the bind whose key name matches.
                        dsBind = BoundDSs.LastOrDefault(l => l.Id == dsId && l.KeyDataName.FastEqualsIgnoreCase(dsField, false));
                    }
                    else
                    {
                        dsBind = BoundDSs.LastOrDefault(l => l.Id == dsId);
                    }
                    
                    // When no matching bind exists yet, the column value is dropped without error.
                    if(dsBind != null)
                    {
                        dsBind.ColumnBinds.Add(new DSColumnBind
                        {
                            ColumnIndex = int.Parse(binds[1]),
                            Answer = answer,
                        });
                    }
                }
            }

            var globalBindNode = instanceNode.GetAttribute(null, "globalbind");
            if (globalBindNode != null)
            {
                var globalkey = globalBindNode.GetValue().Value as string;
                BoundGlobals.Add(new GlobalValBind
                {
                    Key = globalkey,
                    Answer = answer,
                });
            }

            return valNode;
        }

        /// <summary>
        /// Depth-first search that returns the first child whose bind reference has the same names
        /// as the instance reference, or null.
        /// </summary>
        FormElementBase FindElement(FormElementBase element, TreeReference instanceRef)
        {
            foreach (var child in element.Children)
            {
                var bind = child.Bind;
                if (bind != null)
                {
                    var treeRef = bind.TreeRef;
                    if (treeRef != null && treeRef.EqualNames(instanceRef))
                        return child;
                }

                if (child.Children != null)
                {
                    var found = FindElement(child, instanceRef);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the localized long text, then the short text, and uses the label's inner text
        /// only when the group has no text id.
        /// </summary>
        string GetGroupText(GroupDef gDef)
        {
            if (gDef == null)
                return null;

            if (string.IsNullOrEmpty(gDef.TextID))
            {
                return gDef.LabelInnerText;
            }

            var localizer = Controller.FormDef.GetLocalizer();
            // The current locale is used, falling back to the default locale when none is set.
            var loc = localizer.GetLocale() ?? localizer.GetDefaultLocale();
            var text = localizer.GetRawText(loc, gDef.TextID + ";long");
            if (string.IsNullOrEmpty(text)) // if the long text was not provided use the short text
                text = localizer.GetRawText(loc, gDef.TextID);

            return text;
        }
    }

    /// <summary>
    /// One bind per key node carrying slistid. ProcessDataSourceBindings may set Id to Guid.Empty
    /// to exclude it.
    /// </summary>
    public class DSBind
    {
        public Guid Id { get; set; }
        public FormElementBindType BindType { get; set; }
        public string BoundRowId { get; set; }
        public List<DSColumnBind> ColumnBinds { get; set; }
        public string KeyDataName { get; set; }
    }

    public class DSColumnBind
    {
        /// <summary>
        /// Index into the row's cells; values outside the row are logged and skipped when rows are
        /// written.
        /// </summary>
        public int ColumnIndex { get; set; }

        public FormAnswer Answer { get; set; }
    }

    public class GlobalValBind
    {
        public string Key { get; set; }

        public FormAnswer Answer { get; set; }
    }

    /// <summary>What a save reads from the form being filled: the presenter, or the older view model.</summary>
    public interface IFormSaveSource
    {
        FormEntry FormEntry { get; }
        FormController FormController { get; }
        FormScreen Model { get; }
    }
}
