/*
 * Gates background uploads: the constructor initialises FileUploader, and Run hands over to the
 * subclass's OnRun only when no upload is already running and at least one is pending.
 */
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile.Abstraction
{
    public abstract class UploadServiceBase
    {
        protected UploadServiceBase()
        {
            FileUploader.Initialise();
        }

        public void Run()
        {
            if (FileUploader.IsRunning)
                return;
            if (!FileUploader.HasUploads())
                return;

            this.OnRun();
        }


        abstract protected void OnRun();
    }
}
