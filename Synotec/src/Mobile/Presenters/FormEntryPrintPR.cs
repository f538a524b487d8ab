/*
 * Turns a form entry's print template into HTML and sends it to the page's HTML printer once.
 * InitialiseModel loads the entry from the Guid in parameters[0]. InitialisePage gives the printer
 * success, cancel and error handlers, and each shows a message and queues a navigation back. On
 * resume, Generate reuses the template held in memory or on disk while the entry reports it valid.
 * Otherwise it fills the placeholders, inlines local file references on Android and iOS, and saves
 * the result with the current generate key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Common.Entities.ME;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Environment;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public class FormEntryPrintPR : PagePresenterBase<FormEntry, FormEntryPrintVPage>
    {
        #region Model

        public string JobName { get; set; }
        public string GeneratedTemplate { get; set; }
        /// <summary>
        /// Set only after Print returns without throwing, so a failed attempt is retried on the
        /// next resume.
        /// </summary>
        private bool _hasPrinted { get; set; }

        #endregion Model

        #region Init

        protected override void InitialiseModel(params object[] parameters)
        {
            Guid id = (Guid)parameters[0];
            Model = FormEntry.Get(id);

            JobName = Model.FormScreen.Name;
        }

        protected override void InitialisePage()
        {
            base.InitialisePage();

            Page.HtmlPrinter.Set(JobName,
                (v) => GeneratedTemplate,
                Model.GennedTemplatePath,
                printOccured: () => 
                {
                    ShowInfoMessage(VirtualUI.T.FormEntryPrintingSuccess, 3000);
                    AppConfig.Navigation.QueueGoBack();
                },
                cancelOccured: () =>
                {
                    ShowInfoMessage(VirtualUI.T.FormEntryPrintingCanceled, 3000);
                    AppConfig.Navigation.QueueGoBack();
                },
                errorOccurred: (message) =>
                {
                    ShowAlert(VirtualUI.T.FormEntryPrintingError + ": " + message);
                    AppConfig.Navigation.QueueGoBack();
                });
        }

        #endregion Init

        #region Events

        protected override bool CanShowForceSync => false;

        public override void OnResume()
        {
            base.OnResume();
            try
            {
                if (_hasPrinted) return;

                Generate();

                Page.HtmlPrinter.Print();

                _hasPrinted = true;
            }
            catch (Exception ex)
            {
                // The shown message is capped at 100 characters, and XPath exceptions are reported
                // without the exception object.
                ShowCriticalError(ex.Message.SubstringSafe(0, Math.Min(ex.Message.Length, 100)), ex is NRosa.Xpath.XPathException ? null : ex);
            }
        }

        #endregion Events

        #region Internal

        private void Generate()
        {
            // Reuses the in-memory result only while the entry still reports its last template as
            // valid.
            if(string.IsNullOrEmpty(GeneratedTemplate) == false
                && Model.IsLastTemplateValid()) return;

            if(AppConfig.FileSystem.FileExists(Model.GennedTemplatePath))
            {
                if (Model.IsLastTemplateValid())
                {
                    GeneratedTemplate = AppConfig.FileSystem.FileReadText(Model.GennedTemplatePath, AppConfig.UseEncryption);
                    return;
                }

                // A stale generated file is deleted before it is regenerated.
                AppConfig.FileSystem.FileDelete(Model.GennedTemplatePath);
            }

            FormulaHelper helper = new FormulaHelper().InitContext(Model);
            string template = AppConfig.FileSystem.FileReadText(Model.FormScreen.AppTemplatePath, false, true);
            GeneratedTemplate = helper.ReplaceAllPlaceholders(template);

            if (VirtualUI.D.OS.In(DeviceOS.Android, DeviceOS.IOS))
            {
                List<string> removeRefs = new List<string>();
                // Matches quoted substrings containing the app root, with slashes escaped for the
                // regex. Each match is replaced by a base64 data URI of the file, or collected for
                // removal when the file does not exist.
                foreach (Match fileRef in Regex.Matches(GeneratedTemplate, "(?<=\"|')[^\"|']*?" + AppConfig.FileSystem.AppRoot.Replace("/", "\\/") + "[^\"|']*?(?=\"|')"))
                {
                    string filePath = fileRef.Value.Replace("file://", string.Empty);

                    if (!AppConfig.FileSystem.FileExists(filePath))
                    {
                        removeRefs.Add(fileRef.Value);
                        continue;
                    }

                    byte[] blob = AppConfig.FileSystem.FileReadBytes(filePath, AppConfig.UseEncryption);
                    GeneratedTemplate = GeneratedTemplate.Replace(fileRef.Value, "data:" + filePath.GetFileMimeType() + ";base64, " + Convert.ToBase64String(blob));
                }

                // References to missing files are blanked once all matches have been processed.
                foreach (string rref in removeRefs)
                {
                    GeneratedTemplate = GeneratedTemplate.Replace(rref, string.Empty);
                }
            }

            AppConfig.FileSystem.FileWriteText(Model.GennedTemplatePath, GeneratedTemplate, AppConfig.UseEncryption);

            // Records the key this template was generated with, and Save persists it on the entry
            // along with the written file.
            Model.LastTemplateGenerateKey = Model.TemplateGenerateKey;
            Model.Save();
        }

        #endregion Internal
    }
}
