/*
 * Splits a source file into fixed-size part files in an uploads folder under the app root, then
 * posts each part to the API's upload endpoint and deletes it once the server reports no error.
 * AddToUploads writes the parts, named after the server-given upload name plus ".part" and an
 * index. UploadAll takes batches of up to two parts at a time, in sorted order, and uploads each
 * batch in parallel until no part is eligible. A shared failure log keyed by part path holds back
 * any part that failed within the last minute, and a success clears its entry. Initialise must run
 * first so the folder exists and the URL template is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Extensions;
using ServiceStack;
using ServiceStack.ServiceClient.Web;

namespace Synotec.Mobile.Workers
{
    // ReSharper disable once InconsistentNaming
    public static class FileUploader
    {
        private static readonly string? UploadDir = Path.Combine(AppConfig.FileSystem.AppRoot, "uploads");
        private const int PartUploadRequestTimeout = 60;
        /// <summary>
        /// Part path mapped to the time of its last failed attempt; GetNextUploadFilePaths skips a
        /// path while that time is within the last minute.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> _failureLog = new();
        /// <summary>
        /// Both the batch size per pass of UploadAll and so the number of uploads running at once.
        /// </summary>
        private const int MaxParallel = 2;

        /// <summary>
        /// Template whose {0} is replaced by the part file name in UploadPart.
        /// </summary>
        private static string? UploadUrl;
        public static bool IsRunning { get; private set; }

        public static void Initialise()
        {
            AppConfig.FileSystem.DirectoryCreate(UploadDir!);
            SetUploadUrl();
        }

        public static void SetUploadUrl()
        {
            UploadUrl = AppConfig.Settings.ApiServiceUrl + "upload/{0}";
        }

        /// <summary>
        /// True only when a part is eligible right now, so this returns false while parts remain if
        /// all of them failed within the last minute.
        /// </summary>
        public static bool HasUploads()
        {
            var part = GetNextUploadFilePaths();
            return part != null && part.Count > 0;
        }


        /// <summary>
        /// Collapses part files back to their source names, so "x.part0" and "x.part1" are listed
        /// once as "x".
        /// </summary>
        public static List<string> GetPendingUploadFiles()
        {
            var lst = new List<string?>();
            var parts = AppConfig.FileSystem.DirectoryList(UploadDir!);

            if (parts == null || parts.Length == 0)
                return lst!;

            //try to remove part reference
            foreach (var p in parts)
            {
                var file = p;
                // LastIndexOf cuts only the final ".part" suffix; the index > 0 test keeps a name
                // that starts with ".part" whole.
                var index = file.LastIndexOf(".part");
                if (index > 0)
                    file = file.Substring(0, index);

                if (!lst.Contains(file))
                    lst.Add(file);
            }

            return lst!;
        }

        public static void UploadAll()
        {
            if (IsRunning || AppConfig.Provider == null)
                return;

            IsRunning = true;

            try
            {
                var f = GetNextUploadFilePaths();

                // The loop ends when the folder is empty (null) or every remaining part failed
                // within the last minute (empty list).
                while (f != null && f.Count > 0)
                {
                    AppConfig.Logger.Debug(string.Join(",", f.Select(p => Path.GetFileName(p))), "UploadAll");

                    // ForEach blocks until the whole batch finishes; UploadPart catches its own
                    // exceptions, so one failing part does not stop the other.
                    Parallel.ForEach(f, part =>
                    {
                        UploadPart(part);
                    });

                    f = GetNextUploadFilePaths();
                }
            }
            finally
            {
                // Runs even if listing or logging throws, so a later call can start again.
                IsRunning = false;
            }
        }

        public static List<string>? GetNextUploadFilePaths()
        {
            var f = AppConfig.FileSystem.DirectoryList(UploadDir!);

            if (f == null || f.Length == 0)
                return null;

            // Example: a.part0 failed 30 s ago, a.part1 never failed, a.part2 failed 2 min ago
            // gives [a.part1, a.part2]; the string sort puts part10 before part2.
            return f.Where(f => !_failureLog.TryGetValue(f, out var time) || time < CoreTime.Now.AddMinutes(-1)).OrderBy(f => f).Take(MaxParallel).ToList()!;
        }


        public static void UploadPart(string? partPath)
        {
            if (!AppConfig.FileSystem.FileExists(partPath))
                return;

            //need to get the part name
            string partName = Path.GetFileName(partPath)!;

            string?
                postUrl = string.Format(UploadUrl!, partName); // '{0}' is a format specifier - just the filename


            try
            {
                UploadTxResponse? uploadResponse = null;

                using (var client = new JsonServiceClient { Timeout = TimeSpan.FromSeconds(PartUploadRequestTimeout) })
                {
                    using var fs = AppConfig.FileSystem.FileOpen(partPath!, FileMode.Open);
                    // Sends the stream as a file named after the part, with a generic binary
                    // content type.
                    uploadResponse = client.PostFile<UploadTxResponse>(postUrl, fs, partName, "application/octet-stream");
                    fs.Close();
                }

                ProcessPartResponse(uploadResponse, partName, partPath);
            }
            catch (Exception e1)
            {
                //log last attempt
                _failureLog.AddOrUpdate(partPath, CoreTime.Now, (key, val) => CoreTime.Now);
                AppConfig.Logger.Error(e1);
            }
        }



        public static void ProcessPartResponse(UploadTxResponse? r, string? partName, string? partPath)
        {
            // Only a set ErrorCode counts as failure; a null response or null status takes the
            // success branch and deletes the part.
            if (r != null && r.ResponseStatus != null && r.ResponseStatus.ErrorCode != null)
            {
                //log last attempt
                _failureLog.AddOrUpdate(partPath, CoreTime.Now, (key, val) => CoreTime.Now);
                AppConfig.Logger.Error(r.ResponseStatus.ErrorCode + ": " + r.ResponseStatus.Message);
            }
            else
            {
                // For a fixed list of providers, matched on either MasterId or Id, each success is
                // also logged through the error channel with alwaysUploadError set.
                if (AppConfig.Provider?.MasterId.In(new[] { 56227, 58590 }) == true ||
                    AppConfig.Provider?.Id.In(new[] { 56227, 58590 }) == true)
                {
                    AppConfig.Logger.Error("UploadFile (Parts - ProcessPartResponse) - PartName: " + partName + ", PartPath: " + partPath + ", Upload Succeeded", alwaysUploadError: true);
                }

                //remove local file
                if (AppConfig.FileSystem.FileExists(partPath))
                {
                    AppConfig.FileSystem.FileDelete(partPath!);
                }

                // Clears the retry delay so a new part at the same path is not held back.
                _failureLog.TryRemove(partPath, out _);
            }
        }

        /// <summary>
        /// Copies the source in chunks of r.ChunkSize to UploadDir/UploadName.partN and returns the
        /// part names, not full paths; r must not be null, and a ChunkSize of 0 writes nothing and
        /// returns an empty list.
        /// </summary>
        public static List<string?> AddToUploads(string sourcePath, UploadTxResponse? r)
        {
            //copy all source to target
            using var fsSource = AppConfig.FileSystem.FileOpen(sourcePath, FileMode.Open);

            long length = fsSource.Length;
            long bytesWritten = 0;

            //optimize to only set to largest size
            var buffer = new byte[r!.ChunkSize];
            var partNo = 0;
            var path = "";
            var lst = new List<string?>();

            while (fsSource.Read(buffer, 0, buffer.Length) != 0)
            {
                bytesWritten += buffer.Length;

                //cannot exceed length
                if (bytesWritten > length)
                    Array.Resize(ref buffer, buffer.Length - (int)(bytesWritten - length));

                //now write part
                var part = r.UploadName + ".part" + partNo++; //e.g. upload.xxx, part0
                lst.Add(part); //track for logging

                path = Path.Combine(UploadDir!, part);
                AppConfig.FileSystem.FileWriteBytes(path, buffer, false);
            }

            fsSource.Close();
            var _ = AppConfig.FileSystem.FileLength(path);

            return lst!;
        }
    }
}
