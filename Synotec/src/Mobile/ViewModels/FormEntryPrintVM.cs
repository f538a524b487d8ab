/*
 * Produces the printable template text for one form entry, then turns the print outcome into user
 * messages. Initialise loads the entry by its Guid and reuses the generated file on disk while the
 * screen's ETag is unchanged. Otherwise it fills the app template's placeholders and inlines
 * images stored under the app root as base64 data URIs. It then writes the result and records the
 * ETag, so the next call can reuse the file.
 */
using System;
using System.Text.RegularExpressions;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using NRosa.Xpath;

namespace Synotec.Mobile.ViewModels
{
    public class FormEntryPrintVM : ViewModelBase<object>
    {

        public string GeneratedTemplatePath { get; set; }

        public string GeneratedTemplateFolderPath { get; set; }

        public string GeneratedTemplate { get; set; }

        public string JobName { get; set; }


        public override void Initialise(object[] parameters)
        {
            try
            {
                // parameters[0] must be a boxed Guid; a missing or wrong value throws and ends in
                // the catch as a critical error.
                var formEntry = FormEntry.Get((Guid)parameters[0]);
                GeneratedTemplatePath = formEntry.GennedTemplatePath;
                GeneratedTemplateFolderPath = System.IO.Path.GetDirectoryName(GeneratedTemplatePath);
                JobName = formEntry.FormScreen.Name;
                if (AppConfig.FileSystem.FileExists(GeneratedTemplatePath))
                {
                    // A cached file is only reused if it came from the same screen ETag; a stale
                    // file is deleted and rebuilt below.
                    if (formEntry.LastTemplateGenerateScreenEtag == formEntry.FormScreen.ETag)
                    {
                        GeneratedTemplate = AppConfig.FileSystem.FileReadText(GeneratedTemplatePath, AppConfig.UseEncryption);
                        return;  // Already Generated
                    }
                    AppConfig.FileSystem.FileDelete(formEntry.GennedTemplatePath);
                }

                var formulaHelper = new FormulaHelper().InitContext(formEntry);
                var templateText = AppConfig.FileSystem.FileReadText(formEntry.FormScreen.AppTemplatePath, false, true);
                GeneratedTemplate = formulaHelper.ReplaceAllPlaceholders(templateText);


                //Embed all images
                var matches = Regex.Matches(GeneratedTemplate, "(?<=\"|')[^\"|']*?" + AppConfig.FileSystem.AppRoot.Replace("/",@"\/") + "[^\"|']*?(?=\"|')");
                foreach (Match mach in matches)
                {
                    var imagePath = mach.Value.Replace("file://", string.Empty);
                    var imageBytes = AppConfig.FileSystem.FileReadBytes(imagePath, AppConfig.UseEncryption);
                    GeneratedTemplate = GeneratedTemplate.Replace(mach.Value, "data:" + imagePath.GetFileMimeType() + ";base64, " + Convert.ToBase64String(imageBytes));
                }
                AppConfig.FileSystem.FileWriteText(formEntry.GennedTemplatePath, GeneratedTemplate, AppConfig.UseEncryption);
                // Storing the screen ETag lets a later Initialise take the cached branch above.
                formEntry.LastTemplateGenerateScreenEtag = formEntry.FormScreen.ETag;
                // Entries whose screen does not keep history are deleted once the template has
                // been generated, instead of being saved.
                if (!formEntry.FormScreen.Config.CanKeepHistory) //Delete form entry for auto delete job entries
                {
                    formEntry.Delete();
                }
                else
                {
                    formEntry.Save();
                }
            }
            catch (Exception ex)
            {
                // The message is cut to at most 100 characters; a 250-character message shows only
                // its first 100. An XPathException is reported without its exception object.
                SetCriticalError(SharedUtils.SubstringSafe(ex.Message, 0, Math.Min(ex.Message.Length, 100)), ex is XPathException ? null : ex);
            }
        }

        public void PrintingCancelled()
        {
            SetInfoMessage(AppStrings.Current.FormEntryPrintingCanceled,true);
        }

        public void PrintingError(string message)
        {
            SetAlert(AppStrings.Current.FormEntryPrintingError + ": " + message, true);
        }

        public void PrintingComplete()
        {
            SetInfoMessage(AppStrings.Current.FormEntryPrintingSuccess, true);
        }
    }
}
