/*
 * Shared base for question widgets whose answer is a file. The answer text is either a file name
 * relative to the form entry's data directory or a URL, and BinaryPath resolves it. External data
 * arrives through SetBinaryData, which checks the size limit and copies the file under a new
 * timestamp name inside a static lock. It then saves the answer via the parent form with
 * IgnoreDataChange set. ClearAnswer, and SetFile when replacing, delete the stored file first.
 * GetAnswer reports the name only while that file exists on disk.
 */
using System;
using System.IO;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Service.Api;
using NRosa.Core.Model;
using NRosa.Core.Model.Data;
using NRosa.Form.Api;
using ServiceStack.Text;

namespace Synotec.Mobile.ViewModels.FormWidgets
{
	public abstract class BinaryWidgetVM : QuestionWidgetVM, IGetsExternalData
	{
		/// <summary>
		/// Static, so one lock serialises SetFile across every binary widget instance.
		/// </summary>
		protected static readonly object _binaryLock = new object();

		#region Binding properties

		protected string _binaryName;
		protected string _backgroundBinaryName;
		protected bool _isCapture;
		/// <summary>
		/// Upper bound in megabytes used by IsFileTooLarge; subclasses can set their own.
		/// </summary>
		public int MaxFileSizeMB { get; protected set; } = 10;

		#endregion

		#region Constructors

		protected BinaryWidgetVM(FormEntryPrompt model, FormVM parent) : base(model, parent)
		{
			IsWaitingForData = false;
			DeleteSourceFile = true;
			_binaryName = Model.AnswerText;
			// Background media is resolved against the form model's data directory rather than the
			// entry's; see BackgroundBinaryPath.
			_backgroundBinaryName = Model.MediaFileName;
			Clear_Command = new DelegateCommand(Clear_Execute);
		}

		#endregion

		#region Binding properties

		public bool IsWaitingForData { get; set; }
		public bool DeleteSourceFile { get; protected set; }

		public string BackgroundBinaryPath
		{
			get
			{
				if (ParentVM == null || !_backgroundBinaryName.HasValue())
				{
					return null;
				}
				return Path.Combine(ParentVM.Model.DataDirectory, _backgroundBinaryName);
			}
		}

		public string BinaryPath
		{
			get
			{
				if (ParentVM == null || string.IsNullOrEmpty(_binaryName))
				{
					return null;
				}
				// A URL answer is returned as it is instead of being joined to the data directory.
				if (_binaryName.IsValidUrl())
				{
					return _binaryName;
				}
				return Path.Combine(ParentVM.FormEntry.DataDirectory, _binaryName);
			}
		}

		public bool ForceCapture
		{
			get
			{
				return Model != null && Model.FormElement.Attributes.ContainsKey("forceCapture") && !string.IsNullOrEmpty(Model.FormElement.Attributes["forceCapture"]);
			}
		}

		public virtual bool CopyToGallery
		{
			get
			{
				return Model != null && Model.FormElement.Attributes.ContainsKey("gallerySave") && !string.IsNullOrEmpty(Model.FormElement.Attributes["gallerySave"]);
			}
		}

		// clear widget and choose same file again
		public bool Clear_IsSmall => !AppConfig.DeviceInfo.IsTablet;
		public string Clear_Text => AppStrings.Current.Clear;
		/// <summary>
		/// Clear shows only for an editable element with a stored file name.
		/// </summary>
		public virtual bool Clear_Visible => Model != null && !Model.IsReadOnly && _binaryName.HasValue();
		public DelegateCommand Clear_Command { get; private set; }

		#endregion

		#region Action handlers

		public virtual void Clear_Execute(object parameter)
		{
			ClearAnswer();
		}

		public override void ClearAnswer()
		{
			DeleteBinary();
			base.ClearAnswer();
			RaisePropertyChanged("BinaryPath");
			RaisePropertyChanged("Clear_Visible");
		}

		protected void DeleteBinary()
		{
			// A delete that leaves the file in place is only logged; _binaryName is reset either
			// way, so the answer is dropped.
			if (BinaryPath.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath))
			{
				AppConfig.FileSystem.FileDelete(BinaryPath);
				if (AppConfig.FileSystem.FileExists(BinaryPath))
				{
					AppConfig.Logger.Debug("BinaryWidgetVM", "Failed to delete " + BinaryPath);
				}
			}

			_binaryName = null;
		}

		public override IAnswerData GetAnswer()
		{
			return _binaryName.HasValue() && AppConfig.FileSystem.FileExists(BinaryPath)
				? new StringData(_binaryName)
				: null;
		}

		protected virtual void SetFile(string filePath)
		{
			if (_binaryName.HasValue())
			{
				DeleteBinary();
			}
			// A null path clears the answer; the old file was already deleted above.
			if (filePath == null)
			{
				_binaryName = null;
				_isCapture = false;
				return;
			}

			string ext = Path.GetExtension(filePath);
			// The format "yyMMddHHmmssffffff" gives 18 digits of UTC time, from a two-digit year
			// down to millionths of a second, and the source extension is kept, so "clip.m4a"
			// becomes an 18-digit name ending in ".m4a".
			_binaryName = SystemTime.UtcNow.ToString("yyMMddHHmmssffffff") + ext;
			string destPath = BinaryPath;
			AppConfig.FileSystem.FileCopy(filePath, destPath);
			if (DeleteSourceFile)
			{
				AppConfig.FileSystem.FileDelete(filePath);
			}
			// _isCapture is set by subclasses. The gallery copy happens only for captures on
			// elements with a gallerySave attribute, and the flag is reset at the end of each
			// call.
			if (_isCapture && CopyToGallery)
			{
				AppConfig.DeviceInfo.CopyToGallery(ParentVM.Context, BinaryPath);
			}

			_isCapture = false;
		}

		public virtual void SetBinaryData(string result)
		{
			// Only a non-empty result is size-checked; a file over the limit shows an alert and
			// leaves the current answer untouched.
			if (result.HasValue())
			{
				MethodResult methodResult = IsFileTooLarge(result);
				if (methodResult.Failed)
				{
					SetAlert(methodResult.Message);
					return;
				}
			}

			// Lock the code while setting the file and the answer so nothing else tries to
			// access the data if it has not been finalized.

			lock (_binaryLock)
			{
				SetFile(result);
			}

			IsWaitingForData = false;
			IgnoreDataChange = true;
			// The answer is saved after the lock is released; the false argument is the slot that
			// ActionWidgetVM fills with AlwaysTrigger.
			ParentVM.SaveAnswer(GetAnswer(), Model.FormIndex, ValidateConstraintsInline, false, true);
			IgnoreDataChange = false;
			RaisePropertyChanged("BinaryPath");
			RaisePropertyChanged("Clear_Visible");
		}

		public string TargetUrl => Model.FormElement.Attributes.ContainsKey("targetUrl") ? Model.FormElement.Attributes["targetUrl"] : null;

		public bool CaptureFromUrl => TargetUrl.HasValue();

		#endregion

		#region Methods

		public override void RefreshWidget(FormElementStateChange changeFlag)
		{
			base.RefreshWidget(changeFlag);
			if (changeFlag == FormElementStateChange.Enabled)
			{
				RaisePropertyChanged("Clear_Visible");
			}
		}

		protected MethodResult IsFileTooLarge(string result)
		{
			if (result.HasValue() == false)
			{
				return new MethodResult
				{
					Failed = true,
					Message = AppStrings.Current.ErrorOccurred
				};
			}
			// The limit is in bytes: the default 10 MB gives 10*1024*1024 = 10,485,760, so a file
			// one byte larger fails. The result is read as a local path.
			if (new FileInfo(result).Length > MaxFileSizeMB*1024*1024)
			{
				return new MethodResult
				{
					Failed = true,
					Message = string.Format(AppStrings.Current.MaximumFileSize, MaxFileSizeMB.ToString())
				};
			}

			return new MethodResult
			{
				Failed = false
			};
		}

		#endregion
	}
}
