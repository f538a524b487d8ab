/*
 * Gates background downloads: the constructor initialises FileDownloader, and Run hands over to
 * the subclass's OnRun only when no download is already running and at least one is pending.
 */
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile.Abstraction
{
    public abstract class DownloadServiceBase
    {
        protected DownloadServiceBase()
        {
            FileDownloader.Initialise();
        }

        public void Run()
        {
            if (FileDownloader.IsRunning)
                return;
            if (!FileDownloader.HasDownloads())
                return;

            this.OnRun();
        }


        protected abstract void OnRun();
    }
}
