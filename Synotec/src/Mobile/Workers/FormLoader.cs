/*
 * Builds a FormController for a form screen. It first parses the layout XML to find the instance
 * and body, downloads the form's data sources and works out which of their columns to load, then
 * parses the XForm with those sources. Next it fills an evaluation context with built-in values: a
 * counter, field parameters, task fields, workflow step results and screen details. It then
 * imports a saved instance, or one seeded from field parameters, or starts a blank one. Every
 * failure is logged, its message stored in ErrorMessage, and null returned. PopulateListItems
 * reads the instance and body elements that LoadForm stores, so it only works after they are
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Core.Model.Utils;
using NRosa.Form.Api;
using NRosa.Xform.Parse;
using NRosa.Xform.Util;
using ODKCollect.Logic;
using ServiceStack;
using ServiceStack.Text;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Extensions;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;

namespace Synotec.Mobile.Workers
{
    public class FormLoader
    {
        /// <summary>
        /// Holds the exception message whenever LoadForm returns null; a later successful load does
        /// not clear it.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Body element of the layout, found in LoadForm; PopulateListItems scans it for grid
        /// filter attributes.
        /// </summary>
        private XElement _bodyRoot;
        /// <summary>
        /// XForms data element of the layout, used to find list fields and to seed instances from
        /// field parameters.
        /// </summary>
        private XElement _instanceRoot;

        /// <summary>
        /// LoadForm sets this to true on entry, so any value set before the call is overridden.
        /// </summary>
        public bool TimeExecution { get; set; }

        public FormController? LoadForm(FormScreen formdefn, string instanceXmlPath, List<KeyValue> fieldParams, Guid entryId, List<FormStepResult> stepResults, bool isReadOnlyMode, IWorker worker)
        {
            FormEntryController fc;
            FormDef formDef;
            FormController loader;

            TimeExecution = true;
            // Display formats are set through the type names, so they apply to all later date
            // formatting, not just this form; these defaults stand unless the provider sets a date
            // format.
            DateData.DisplayFormat = "dd-MM-yyyy";
            TimeData.DisplayFormat = "HH:mm";
            DateTimeData.DisplayFormat = "dd-MM-yyyy HH:mm";

            // Only a non-empty DateFormat switches all three formats to the provider's settings.
            if (!string.IsNullOrEmpty(AppConfig.Provider.Config.DateFormat))
            {
                DateData.DisplayFormat = AppConfig.Provider!.Config.DateFormat!;
                TimeData.DisplayFormat = AppConfig.Provider!.Config.TimeFormat!;
                DateTimeData.DisplayFormat = AppConfig.Provider!.Config.GetDateTimeFormat();
            }

            Stopwatch? s = null;
            if (TimeExecution)
                s = Stopwatch.StartNew();

            try
            {
                // The layout is read with decryption when enabled and parsed here only to locate
                // elements; the XForm itself is parsed again from the file stream further down.
                var layout = XElement.Parse(AppConfig.FileSystem.FileReadText(formdefn.LayoutJsvPath, IsEncrypted: AppConfig.UseEncryption));
                // If no XForms data element exists this is null and the HasAttributes access below
                // throws, ending in the general catch with a null result.
                _instanceRoot = layout.Descendants(XName.Get("data", "http://www.w3.org/2002/xforms")).FirstOrDefault();

                // DesignerRev is taken from the rev attribute only while unset (0); for example
                // rev="120" gives 120, which later turns off the body filter scan in
                // PopulateListItems. A non-numeric rev makes int.Parse throw.
                if (formdefn.BaseConfig.DesignerRev == 0 && _instanceRoot.HasAttributes)
                {
                    var rev = _instanceRoot.AttributeValueOrEmpty("rev");
                    if (rev.HasValue())
                        formdefn.BaseConfig.DesignerRev = int.Parse(rev);
                }

                _bodyRoot = layout.Descendants(XName.Get("body", "http://www.w3.org/1999/xhtml")).FirstOrDefault();

                if (TimeExecution)
                {
                    s.Stop();
                    s = Stopwatch.StartNew();
                }

                var sources = new Dictionary<string, IDataSource>();
                var dataSourceIds = formdefn.DataSourceIds;

                if (dataSourceIds != null)
                {
                    // Replaces the empty dictionary; when DataSourceIds is null the parser below
                    // receives no sources.
                    sources = TransferScheduler.CheckAndDownloadDataSources(dataSourceIds);
                    PopulateListItems(sources, formdefn.BaseConfig.DesignerRev);
                }

                if (TimeExecution)
                {
                    s.Stop();
                    s = Stopwatch.StartNew();
                }

                using var fileStream = AppConfig.FileSystem.FileOpen(formdefn.LayoutJsvPath, FileMode.Open);
                // The sources are passed so list references in the form resolve against the
                // downloaded data.
                formDef = XFormUtils.GetFormFromInputStream(fileStream, sources);
                fileStream.Close();
            }
            catch (FileNotFoundException e1)
            {
                // The three catches differ only in type; each logs, stores the message and returns
                // null, with the general one last so the specific ones match first.
                AppConfig.Logger.Error(e1);
                ErrorMessage = e1.Message;
                return null;
            }
            catch (XFormParseException xe)
            {
                AppConfig.Logger.Error(xe);
                ErrorMessage = xe.Message;
                return null;
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error(ex);
                ErrorMessage = ex.Message;
                return null;
            }

            if (TimeExecution)
            {
                s.Stop();
                s = Stopwatch.StartNew();
            }

            //set built in properties
            var context = new EvaluationContext(formDef?.Instance?.GetRoot()?.GetRef());
            
            // COUNTER is the next counter value for this screen key.
            context.BuiltInValues["COUNTER"] = FormScreen.GetNextCounter(formdefn.ScreenKey).ToString();
            
            // PARAM1 defaults to empty so expressions using it still resolve when there are no
            // parameters; the loop below overwrites it.
            context.BuiltInValues["PARAM1"] = string.Empty;

            if (fieldParams != null && fieldParams.Count > 0)
            {
                // Parameters are numbered from 1: [a, b] gives PARAM1 = a and PARAM2 = b.
                for (var i = 0; i < fieldParams.Count; i++)
                    context.BuiltInValues["PARAM" + (i + 1)] = fieldParams[i].Val;
            }

            Task? t = null;
            var entry = FormEntry.Get(entryId);

            // A task is looked up only for an existing entry with a non-empty TaskId; otherwise no
            // TASK- values are set.
            if (entry != null && entry.TaskId != Guid.Empty)
                t = Task.Get(entry.TaskId);

            if (t != null)
            {
                context.BuiltInValues["TASK-ADDITIONALINFO"] = t.AdditionalInfo;
                context.BuiltInValues["TASK-COMPLETEAT"] = t.CompleteAtText;
                context.BuiltInValues["TASK-COMPLETEATLAT"] = t.CompleteAtLat.ToString();
                context.BuiltInValues["TASK-COMPLETEATLON"] = t.CompleteAtLon.ToString();
                context.BuiltInValues["TASK-EXTERNALID"] = t.ExternalId;
                context.BuiltInValues["TASK-ID"] = t.Id.ToString();
                // Boolean text is upper-cased, so True becomes "TRUE".
                context.BuiltInValues["TASK-ISOVERDUE"] = t.IsOverdue.ToString().ToUpper();
                context.BuiltInValues["TASK-NAME"] = t.Name;
                context.BuiltInValues["TASK-PERFORMWITHIN"] = t.PerformWithin.ToString();
                // Local times keep only their first 19 characters, the date and time to the
                // second; the UTC variants are left whole.
                context.BuiltInValues["TASK-COMPLETEBY"] = DateHelper.To8601DateTime(t.CompleteBy.ToLocalTime()).SubstringSafe(0, 19);
                context.BuiltInValues["TASK-COMPLETEBYUTC"] = DateHelper.To8601DateTime(t.CompleteBy);
                context.BuiltInValues["TASK-STARTTIME"] = DateHelper.To8601DateTime(t.StartTime.ToLocalTime()).SubstringSafe(0, 19);
                context.BuiltInValues["TASK-STARTTIMEUTC"] = DateHelper.To8601DateTime(t.StartTime);
            }

            context.BuiltInValues["FILEURLROOT"] = FormEntry.GetFileUrl(entryId, string.Empty);

            if (stepResults != null && stepResults.Count > 0)
            {
                long ticks = 0;

                foreach (var sr in stepResults)
                {
                    // The "STEP-" prefix and step name go through ToLowerSafe before the
                    // upper-case suffixes are appended.
                    var stepName = ("STEP-" + sr.StepName).ToLowerSafe();
                    context.BuiltInValues[stepName + "-RESULT"] = sr.Result;
                    context.BuiltInValues[stepName + "-EMAIL"] = sr.UserEmail;
                    context.BuiltInValues[stepName + "-FIRST"] = sr.UserFirstName;
                    context.BuiltInValues[stepName + "-LAST"] = sr.UserLastName;

                    // STEP-COMPLETED and STEP-CURRENT come from the step with the highest
                    // ServerTicks; for ticks 5, 9, 7 the values come from the step with 9. Ticks
                    // start at 0, so a step with ServerTicks of 0 or less never sets them, and a
                    // tie keeps the earlier step.
                    if (sr.ServerTicks <= ticks)
                        continue;

                    context.BuiltInValues["STEP-COMPLETED"] = sr.StepName ?? string.Empty;
                    context.BuiltInValues["STEP-CURRENT"] = sr.NextStep ?? string.Empty;
                    ticks = sr.ServerTicks;
                }
            }

            context.BuiltInValues["SCREENVERSION"] = formdefn.VersionNo.ToString();
            context.BuiltInValues["SCREENDATE"] = DateHelper.To8601DateTime(formdefn.LastUpdated);
            // Format "N" gives 32 hex digits without hyphens; FORMGUIDFULL uses the default
            // hyphenated form.
            context.BuiltInValues["FORMGUID"] = formdefn.Id.ToString("N");
            context.BuiltInValues["FORMGUIDFULL"] = formdefn.Id.ToString();

            // The context is set before the entry model is built and before Initialize, so
            // expressions evaluated while initialising see these values.
            formDef.SetEvaluationContext(context);

            fc = new FormEntryController(new FormEntryModel(formDef, isReadOnlyMode));

            try
            {
                string? theInstance = null;

                // A saved instance on disk takes priority over field parameters.
                if (instanceXmlPath != null && AppConfig.FileSystem.FileExists(instanceXmlPath))
                {
                    // The finally block below resets this flag whatever the outcome.
                    formDef.IsLoadingExistingEntry = true;

                    //check plain text
                    theInstance = AppConfig.FileSystem.FileReadText(instanceXmlPath, IsEncrypted: AppConfig.UseEncryption);

                    // Falls back to reading the raw bytes and decoding them with StreamReader,
                    // which detects the encoding from a byte order mark.
                    if (!theInstance.StartsWith("<"))
                        theInstance = new StreamReader(new MemoryStream(AppConfig.FileSystem.FileReadBytes(instanceXmlPath, IsEncrypted: AppConfig.UseEncryption))).ReadToEnd();

                    //apply remembered linked files on reload
                    if (AppConfig.User.RememberAnswers)
                    {
                        var file = AppConfig.FileSystem;
                        var linkedPaths = file.DirectoryList(formdefn.RememberedFilesDirectoryPath);

                        if (linkedPaths != null)
                        {
                            foreach (var linkedPath in linkedPaths)
                            {
                                var fileName = Path.GetFileName(linkedPath);
                                var path2 = Path.Combine(FormEntry.GetDataDirectory(entryId), fileName);

                                // Remembered files are copied into the entry's data folder only
                                // where no file of that name exists, so files already in the entry
                                // are not overwritten.
                                if (!File.Exists(path2))
                                    file.FileCopy(linkedPath, path2);
                            }
                        }
                    }
                }
                else if (fieldParams != null && fieldParams.Count > 0)
                    theInstance = XFormUtils.LoadInstanceWithFieldParams(_instanceRoot, fieldParams).ToString();

                if (theInstance != null)
                {
                    ImportData(theInstance, fc);
                    // The second argument is false when an instance was imported and true for a
                    // blank form; the third reports whether field parameters were given.
                    formDef.Initialize(worker, false, fieldParams != null);
                }
                else
                    formDef.Initialize(worker, true);
            }
            catch (Exception e) {
                AppConfig.Logger.Error(e);
                ErrorMessage = e.Message;
                return null;
            }
            finally
            {
                formDef.IsLoadingExistingEntry = false;
            }

            if (TimeExecution)
            {
                s.Stop();
                s = Stopwatch.StartNew();
            }

            if (TimeExecution)
                s.Stop();

            loader = new FormController(fc);
            return loader;
        }

        /**
	 * Import data model into XForm.
	 * 
	 * @param instanceXml
	 * @return
	 */
        public virtual bool ImportData(string instanceXml, FormEntryController fec)
        {
            //parse data model
            var primaryInstanceElem = XFormParser.RestoreDataModel(instanceXml, null);
            //create deep copy of element so we don't corrupt the xform defintion
            var newRoot = fec.Model.Form.Instance.GetRoot().DeepCopy(true);
            //update multiplicities for new node
            var treeRef = TreeReference.RootRef();
            // Root of the data restored from the saved XML.
            var element = primaryInstanceElem.GetRoot();

            // Returns false and leaves the form's instance untouched when the saved root name
            // differs from the form's root or its multiplicity is not 0.
            if (!element.Name.Equals(newRoot.Name) || element.Multiplicity != 0)
                return false;

            treeRef.Add(newRoot.Name, TreeReference.IndexUnbound);
            // Fills the deep copy from the saved data and only then swaps it in, so a failure
            // while populating leaves the form's original instance in place.
            newRoot.Populate(primaryInstanceElem.GetRoot(), fec.Model.Form);
            fec.Model.Form.Instance.SetRoot(newRoot);

            // Reapplies the current language after the root is replaced, but only when the form
            // defines languages.
            if (fec.Model.Languages != null)
                fec.Model.Form.LocaleChanged(fec.Model.Language, fec.Model.Form.GetLocalizer());

            return true;
        }

        /// <summary>
        /// For each data source, gathers every column index the form uses, then loads choices for
        /// just those columns. Column 1 is always included, along with the source's default display
        /// columns, columns named by extra fields, the column attributes on list fields, and, for
        /// designer revisions of 99 or below, filter headers found in the body.
        /// </summary>
        private void PopulateListItems(Dictionary<string, IDataSource> sources, int designerRev)
        {
            var jser = new JsonSerializer<List<RowFormula>>();

            foreach (var dsid in sources.Keys)
            {
                var ds = sources[dsid] as DataSource;
                var choiceColumns = ds.GetDefaultDisplayColumns();
                choiceColumns.AddIfNotExists(1);

                //scan for instance reference (pull all columns for efficiency)
                var listFields = _instanceRoot.Descendants().Where(x => x.Attribute((XName?)"slistid") != null && x.Attribute((XName?)"slistid")?.Value == dsid);

                foreach (var listField in listFields)
                {
                    //scan for all additional list fields
                    var colFieldPrefix = listField.Name.LocalName + "zz";

                    // Example: for list field "city", siblings "cityzz3" and "cityzz7" add columns
                    // 3 and 7, while "cityzzx" fails TryParse and is skipped.
                    foreach (var extraField in listField.Parent!.Descendants().Where(x => x.Name.LocalName.StartsWith(colFieldPrefix)))
                    {
                        if (int.TryParse(extraField.Name.LocalName.Replace(colFieldPrefix, string.Empty), out var colVal))
                        {
                            if (!choiceColumns.Contains(colVal))
                                choiceColumns.Add(colVal);
                        }
                    }

                    //now check for 'trick' attributes, which store expressions areound columns within the list
                    foreach (var att in listField.Attributes())
                    {
                        if (!att.Name.LocalName.In("displayColumn", "valueColumn", "sortColumn"))
                            continue;

                        // int.Parse throws on non-numeric text; negative values such as -1 are
                        // parsed but not added.
                        var val = int.Parse(att.Value);
                        if (!choiceColumns.Contains(val) && val >= 0)
                            choiceColumns.Add(val);
                    }

                    // Only layouts from designer revision 99 or below keep grid filters on body
                    // elements.
                    if (designerRev <= 99)
                    {
                        //now check for reference to list in the body, referring to grid date filters
                        var bodyElements = _bodyRoot.Descendants().Where(x => x.Attribute((XName)"ref") != null && x.Attribute((XName)"ref")!.Value != null && x.Attribute((XName)"ref")!.Value!.EndsWith("/" + listField.Name.LocalName) && x.Attribute((XName?)"filters") != null && x.Attribute((XName?)"filters")?.Value != null);

                        foreach (var bodyElement in bodyElements)
                        {
                            // Filters are stored with single quotes, which are swapped for double
                            // quotes so the text parses as JSON.
                            var filters = bodyElement.Attribute((XName)"filters")!.Value.Replace('\'', '\"');
                            var rowFormulas = jser.DeserializeFromString(filters);

                            foreach (var rowFormula in rowFormulas)
                            {
                                var colVal = rowFormula.Header;
                                if (!choiceColumns.Contains(colVal))
                                    choiceColumns.Add(colVal);
                            }
                        }
                    }
                }

                ds.LoadChoices(choiceColumns);
                // LoadedColumnIndexes is given the same list object that was passed to
                // LoadChoices.
                ds.LoadedColumnIndexes = choiceColumns;
            }
        }
    }
}
