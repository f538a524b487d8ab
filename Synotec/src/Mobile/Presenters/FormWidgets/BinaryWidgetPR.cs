/*
 * Base presenter for form widgets whose answer is a binary file kept in the form's data directory
 * under a generated name. A new file path arrives through SetBinaryData, which checks its size,
 * then, under a shared lock, has SetFile replace any earlier file with a renamed copy. It then
 * saves the answer to the parent form and refreshes the view. _binaryName holds the stored name,
 * and GetAnswer reports it only while that file exists on disk.
 */
using System;
using System.IO;
using NRosa.Form.Api;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using NRosa.Core.Model.Data;
using Synotec.Mobile.Pages.FormWidgets;
using Synotec.Mobile.Utils;

namespace Synotec.Mobile.Presenters.FormWidgets
{
    public abstract class BinaryWidgetPR<V> : FormWidgetPresenter<V>, IBinaryWidgetPR, IGetsExternalData
      where V : BinaryVWidget, new()
    {
        /// <summary>
        /// Static in a generic class, so there is one lock per concrete V, shared by every instance
        /// of that type.
        /// </summary>
        protected static readonly object _binaryLock = new object();
        protected string _binaryName;
        protected string _backgroundBinaryName;

        /// <summary>
        /// SetFile reads this to decide on a gallery copy and always resets it to false afterwards,
        /// so it affects only the next file set.
        /// </summary>
        protected bool _isCapture;
        const int DYNAMIC_IMAGE_DELAY_MS = 500;
        protected BackgroundScheduler brf;

        public bool HasCropped { get; set; } // remember crop status

        public int MaxFileSizeMB { get; protected set; } = 10;

        protected BinaryWidgetPR(FormEntryPrompt model, FormPR parent)
            : base(model, parent)
        {
            IsWaitingForData = false;
            DeleteSourceFile = true;

            // The answer text is the stored file name, not a full path; the paths are rebuilt by
            // BinaryPath and BackgroundBinaryPath.
            _binaryName = Model.AnswerText;
            _backgroundBinaryName = Model.MediaFileName;
        }

        public override void Initialise()
        {
            base.Initialise();
            VView.ClearBtn.Set(size: VirtualUI.D.IsTablet ? Size.Large : Size.Large, tapped: ClearAnswer, visibleFn: (v) => { return CanClear; });
        }

        protected virtual bool CanClear => Model != null && !Model.IsReadOnly &&
            !string.IsNullOrEmpty(_binaryName);

        public bool IsWaitingForData { get; set; }

        public bool DeleteSourceFile { get; protected set; }

        public string BackgroundBinaryPath
        {
            get
            {
                if (Parent == null || string.IsNullOrEmpty(_backgroundBinaryName))
                    return null;

                // A URL is returned as is; any other name resolves against the model's data
                // directory, unlike BinaryPath, which uses the form entry's directory and
                // sanitises the name.
                if (SharedUtils.IsValidUrl(_backgroundBinaryName))
                    return _backgroundBinaryName;

                return Path.Combine(Parent.Model.DataDirectory, _backgroundBinaryName);
            }
        }

        public string BinaryPath
        {
            get
            {
                if (Parent == null || string.IsNullOrEmpty(_binaryName))
                    return null;

                if (SharedUtils.IsValidUrl(_binaryName))
                    return _binaryName;

                return Path.Combine(Parent.FormEntry.DataDirectory, _binaryName.ToValidFileName());
            }
        }

        /// <summary>
        /// Any non-empty attribute value, even "false", turns this on; only a missing or empty
        /// attribute leaves it off.
        /// </summary>
        public bool ForceCapture => Model != null && Model.FormElement.Attributes.ContainsKey("forceCapture") &&
            !string.IsNullOrEmpty(Model.FormElement.Attributes["forceCapture"]);

        public virtual bool CopyToGallery => Model != null && Model.FormElement.Attributes.ContainsKey("gallerySave") &&
            !string.IsNullOrEmpty(Model.FormElement.Attributes["gallerySave"]);

        public string TargetUrl
        {
            get
            {
                if (Model.FormElement.Attributes.ContainsKey("targetUrl"))
                    return Model.FormElement.Attributes["targetUrl"];

                return null;
            }
        }

        public bool CaptureFromUrl => !string.IsNullOrEmpty(TargetUrl);

        public override void ClearAnswer()
        {
            DeleteBinary();
            HandleAnswerChanged();
        }

        protected virtual void UpdateBinaryUI()
        {

        }

        protected void DeleteBinary()
        {
            // The path is read before the name is cleared, because BinaryPath returns null once
            // _binaryName is null.
            string path = BinaryPath;
            _binaryName = null;

            if (SharedUtils.HasValue(path) && AppConfig.FileSystem.FileExists(path))
            {
                UpdateBinaryUI();

                AppConfig.FileSystem.FileDelete(path);

                // A failed delete is only logged; the answer is already cleared either way.
                if (AppConfig.FileSystem.FileExists(path))
                    AppConfig.Logger.Debug("Failed to delete " + path, nameof(DeleteBinary));
            }
        }

        public override IAnswerData GetAnswer()
        {
            // A name whose file has gone from disk counts as no answer.
            if (SharedUtils.HasValue(_binaryName) && SharedUtils.HasValue(BinaryPath) && AppConfig.FileSystem.FileExists(BinaryPath))
            {
                return new StringData(_binaryName);
            }
            else
            {
                return null;
            }
        }

        protected virtual void SetFile(string filePath)
        {
            // Delete pre-existing binary file
            if (SharedUtils.HasValue(_binaryName))
                DeleteBinary();

            // A null or missing source leaves the widget with no answer, after any old file was
            // already deleted above.
            if (filePath == null || !AppConfig.FileSystem.FileExists(filePath))
            {
                _binaryName = null;
            }
            else
            {
                // Generate a unique file name based on time in an attempt to create one that will sync but not clash with
                // other user's files
                string ext = Path.GetExtension(filePath);
                // The name is the UTC time plus a random 0 to 9,999,999 ticks (under one second),
                // as 18 digits plus the source extension, e.g. 18 digits followed by ".png" for a
                // PNG source.
                _binaryName = CoreTime.UtcNow.AddTicks(AppUtils.Random.Next(0, 10000000)).ToString("yyMMddHHmmssffffff") + ext;
                string dest = BinaryPath;

                AppConfig.FileSystem.FileCopy(filePath, dest);
                // DeleteSourceFile is true from the constructor, so by default the source is
                // removed once copied.
                if (DeleteSourceFile)
                    AppConfig.FileSystem.FileDelete(filePath);

                if (_isCapture && CopyToGallery)
                    VirtualUI.D.CopyToGallery(Parent.Context, BinaryPath);
            }

            _isCapture = false;
        }

        public virtual void SetBinaryData(string result)
        {
            if (SharedUtils.HasValue(result))
            {
                // Only non-empty results are checked, since IsFileTooLarge fails an empty one; an
                // empty or missing path passes through and clears the answer in SetFile.
                var success = IsFileTooLarge(result);
                if (success.Failed)
                {
                    Parent.ShowAlert(success.Message);
                    return;
                }
            }

            lock (_binaryLock)
            {
                SetFile(result);
            }

            IsWaitingForData = false;

            // The flag is raised only for the length of this save, marking the change as coming
            // from the presenter itself.
            IgnoreDataChange = true;
            Parent.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true, false);
            IgnoreDataChange = false;
            VView.UpdateUI();
        }

        protected MethodResult IsFileTooLarge(string result)
        {
            var mr = new MethodResult();
            if (!SharedUtils.HasValue(result))
            {
                mr.Failed = true;
                mr.Message = VirtualUI.T.ErrorOccurred;
            }
            else if (!AppConfig.FileSystem.FileExists(result))
            {
                mr.Failed = false;
            }
            else
            {
                var fileInfo = new FileInfo(result);
                // With the default 10 MB the limit is 10,485,760 bytes; a file of exactly that
                // size passes, and one byte more fails.
                if (fileInfo.Length > MaxFileSizeMB * 1024 * 1024)
                {
                    mr.Failed = true;
                    mr.Message = string.Format(VirtualUI.T.MaximumFileSize, MaxFileSizeMB.ToString());
                }
                else
                {
                    mr.Failed = false;
                }
            }

            return mr;
        }
    }
}
