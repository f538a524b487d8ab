/*
 * Downloads server files in numbered parts and reassembles them at their destination paths. Each
 * pending download is a .stat file in DownloadDir holding a serialized FileStat, and
 * AddToDownloads writes one with every part marked ".". DownloadAll repeatedly takes the first
 * stat file by name, fetches the parts still marked ".", concatenates them, and deletes the stat
 * file and its parts. The stat file on disk is the shared state: each finished part is recorded in
 * it at once, so an interrupted download resumes with only the missing parts. Stat files that
 * recently failed are skipped for a minute through an in-memory failure log.
 */
using System;
using Android.App;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Java.Util.Zip;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using Newtonsoft.Json;
using ServiceStack.Text;

namespace Synotec.Mobile.Workers
{
    public static class FileDownloader
    {
        /// <summary>
        /// Evaluated when the class is first used, so AppConfig.FileSystem must be set up by then;
        /// FileStat's paths depend on it too.
        /// </summary>
        public static readonly string DownloadDir = Path.Combine(AppConfig.FileSystem.AppRoot, "downloads");

        /// <summary>
        /// Maps a stat file name to the time of its last failure, and GetNextDownloadFilePath skips
        /// entries less than a minute old. It also serves as the lock object for the running flag.
        /// </summary>
        static readonly Dictionary<string, DateTime> _failureLog = new Dictionary<string, DateTime>();

        /// <summary>
        /// Maps the destination path of each file assembled by this process to its byte size, so a
        /// repeat request can be copied instead of downloaded.
        /// </summary>
        static Dictionary<string, long> _DownloadedFiles = new Dictionary<string, long>();

        /// <summary>
        /// Null until Initialise or SetDownloadUrl runs; string.Format in DownloadPart throws on a
        /// null format.
        /// </summary>
        static string DownloadUrl;
  
        public static bool IsRunning { get; private set; }

        public static void Initialise()
        {
            AppConfig.FileSystem.DirectoryCreate(DownloadDir);
            SetDownloadUrl();
        }
        
        public static void SetDownloadUrl()
        {
            // The placeholders are filled with the stat's FileName and the part number.
            DownloadUrl = AppConfig.Settings.ApiServiceUrl + "download?Filename={0}&Partno={1}";
        }

        public static bool HasDownloads()
        {
            return GetNextDownloadFilePath() != null;
        }
        
        public static List<string> GetPendingDownloadFiles()
        {
            var list = new List<string>();
            var files = AppConfig.FileSystem.DirectoryList(DownloadDir, false);

            if (files == null || files.Length == 0)
                return list;

            foreach (var f in files)
            {
                var file = f;
                // Strips ".stat", so "a.pdf.stat" is listed as "a.pdf". Part files such as
                // "a.pdf.part0" keep their names, and the Contains check keeps each name once.
                var p = file.LastIndexOf(".stat");

                if (p > 0)
                    file = file.Substring(0, p);

                if (!list.Contains(file))
                    list.Add(file);
            }

            return list;
        }

        public static void DownloadAll()
        {
            // Stops re-entry while a run is in progress; two jobs started together would
            // otherwise assemble the same file at once.
            lock (_failureLog)
            {
                // Returns at once when no provider is configured, or while another call is
                // running.
                if (IsRunning || AppConfig.Provider == null)
                    return;

                IsRunning = true;
            }

            try
            {
                // The loop ends only when no stat file is left outside its one-minute back-off.
                var currentPath = GetNextDownloadFilePath();

                while (currentPath != null)
                {
                    AppConfig.Logger.Debug(Path.GetFileName(currentPath), "DownloadAll");

                    var statFile = FileStat.Get(currentPath, AppConfig.FileSystem);

                    // A stat file that can't be read is passed over.
                    if (statFile == null)
                    {
                        currentPath = GetNextDownloadFilePath();
                        continue;
                    }
                    
                    // Matches on file name only, ignoring the directory, and is accepted only when
                    // the byte count is also the same.
                    var match = _DownloadedFiles.FirstOrDefault(val =>
                        Path.GetFileName(val.Key).FastEqualsIgnoreCase(Path.GetFileName(statFile.DestinationPath)));

                    var downloadedPath = match.Key;
                    
                    var preDownloaded = downloadedPath.HasValue() && match.Value == statFile.Bytes;
                    
                    if (preDownloaded)
                    {
                        try
                        {
                            // Copies only when the earlier file sits at a different path; either
                            // way the stat file is then removed.
                            if (downloadedPath != statFile.DestinationPath)
                            {
                                AppConfig.FileSystem.DirectoryCreate(Path.GetDirectoryName(statFile.DestinationPath));
                                AppConfig.FileSystem.FileCopy(downloadedPath, statFile.DestinationPath);

                            }

                            statFile.DeleteSelfAndParts(AppConfig.FileSystem);
                        }
                        catch (Exception)
                        {
                            // If the earlier file is gone, its cache entry is dropped. The stat
                            // file remains, so the next pass finds it again, sees no match and
                            // downloads it. If the file still exists, the stat file backs off for
                            // a minute.
                            if (!AppConfig.FileSystem.FileExists(downloadedPath))
                            {
                                _DownloadedFiles.Remove(downloadedPath);
                            }
                            else
                            {
                                _failureLog[statFile.GetSelfFileName()] = CoreTime.Now;
                            }
                        }
                    }

                    if (!preDownloaded)
                        DownloadAllParts(statFile);

                    currentPath = GetNextDownloadFilePath();
                }
            }
            finally
            {
                IsRunning = false;
            }
        }

        public static string GetNextDownloadFilePath()
        {
            var files = AppConfig.FileSystem.DirectoryList(DownloadDir, false);

            if (files == null || files.Length == 0)
                return null;

            // Stat files are taken in name order. Example: one that failed 30 seconds ago is
            // skipped, and one that failed 90 seconds ago is returned.
            foreach (var f in files.Where(f => f.EndsWith(".stat")).OrderBy(f => f))
            {
                var fn = Path.GetFileName(f);

                if (_failureLog.ContainsKey(fn) && _failureLog[fn] >= CoreTime.Now.AddMinutes(-1))
                    continue;

                return f;
            }
            
            return null;
        }

        public static void DownloadAllParts(FileStat statFile)
        {
            try
            {
                // ToList snapshots the pending parts before DownloadPart starts changing PartLog
                // values.
                foreach (var pts in statFile.PartLog.Where(p => p.Value == ".").ToList())
                {
                    DownloadPart(statFile, pts.Key);
                }

                // Re-read from disk so that the reassembly check uses the part log as it was last
                // written.
                statFile = FileStat.Get(statFile.GetSelfPath(), AppConfig.FileSystem);

                if (statFile.CanReassemble())
                {
                    statFile.AssembleFileAndMoveToEntryPath(AppConfig.FileSystem);
                    statFile.DeleteSelfAndParts(AppConfig.FileSystem);
                    
                    // Recorded so that a later request for a file with the same name and size is
                    // copied from here.
                    _DownloadedFiles.Add(statFile.DestinationPath, statFile.Bytes);
                }
                else
                {
                    throw new Exception("Could not re-assemble stat file");
                }
            }
            catch (Exception ex)
            {
                // On a connection failure the stat file and parts are kept and back off for a
                // minute, so the next pass resumes with the missing parts.
                if (ex.IsConnectionFailure())
                {
                    if (!_failureLog.ContainsKey(statFile.GetSelfFileName()))
                        _failureLog.Add(statFile.GetSelfFileName(), CoreTime.Now);
                    else
                        _failureLog[statFile.GetSelfFileName()] = CoreTime.Now;

                    return;
                }

                var webex = ex as WebException;

                if (webex != null)
                {
                    var resp = webex.Response as HttpWebResponse;

                    // A 404 discards the stat file and its parts and has TransferScheduler
                    // schedule the file again from the start; other HTTP errors only back off.
                    if (resp != null && resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        statFile.DeleteSelfAndParts(AppConfig.FileSystem);
                        TransferScheduler.FileDownload(statFile.DestinationPath, statFile.Id, statFile.Type, 3);
                    }
                    else
                    {
                        if (!_failureLog.ContainsKey(statFile.GetSelfFileName()))
                            _failureLog.Add(statFile.GetSelfFileName(), CoreTime.Now);
                        else
                            _failureLog[statFile.GetSelfFileName()] = CoreTime.Now;
                    }
                }
                else
                {
                    // Any other exception discards the stat file and its parts and logs the error,
                    // so the download is dropped rather than retried.
                    statFile.DeleteSelfAndParts(AppConfig.FileSystem);
                    AppConfig.Logger.Error(ex, null, false, "DownloadAllParts");
                }
            }
        }

        public static void DownloadPart(FileStat statFile, int partNo)
        {
            var url = string.Format(DownloadUrl, statFile.FileName, partNo);
            // A failure here propagates to DownloadAllParts with this part still marked ".".
            using (var wc = new WebDownload(60000))
            {
                using (var responseStream = wc.OpenRead(new Uri(url)))
                {
                    ProcessFileDownload(responseStream, statFile, partNo);
                }
            }
        }

        private static void ProcessFileDownload(Stream responseStream, FileStat statFile, int partNo)
        {
            var destStreamPath = statFile.GetPartPath(partNo);

            // FileMode.Create truncates any partial part left by an earlier attempt.
            using (var fileStream = AppConfig.FileSystem.FileOpen(destStreamPath, FileMode.Create))
            {
                int bytesRead;
                byte[] buffer = new byte[1048576];

                while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                }
                fileStream.Flush();
                fileStream.Close();
            }
            // The part is marked only after its data has been flushed and closed; any value other
            // than "." counts as done for CanReassemble.
            statFile.PartLog[partNo] = "Downloaded " + CoreTime.UtcNow + " UTC";
            statFile.WriteToDisk();
        }

        public static void AddToDownloads(string destPath, DownloadTxResponse r)
        {
            var statFile = new FileStat
            {
                Bytes = r.Bytes,
                DestinationPath = destPath,
                FileName = r.Filename,
                Id = r.Id,
                Parts = r.Parts,
                ProviderId = AppConfig.Provider.Id,
                Type = r.Type,
                UserId = AppConfig.User.Id,
                PartLog = new Dictionary<int, string>(r.Parts)
            };
            // The constructor argument above only sets capacity. Every part starts as pending
            // here, and writing the stat file is what queues the download for DownloadAll.
            for (var i = 0; i < r.Parts; i++)
            {
                statFile.PartLog.Add(i, ".");
            }
            statFile.WriteToDisk();
        }
    }

    public class FileStat
    {
        public Guid Id { get; set; }

        public int ProviderId { get; set; }

        public string FileName { get; set; }

        public string DestinationPath { get; set; }

        public int Parts { get; set; }

        public long Bytes { get; set; }

        public TransferType Type { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Maps each part number to its status: "." while pending, otherwise a note of when the
        /// part arrived.
        /// </summary>
        public Dictionary<int, string> PartLog { get; set; }

        public string GetSelfFileName()
        {
            return Path.GetFileName(GetSelfPath());
        }

        public string GetPartPath(int part)
        {
            return Path.Combine(FileDownloader.DownloadDir, this.FileName + ".part" + part);
        }

        public string GetSelfPath()
        {
            return Path.Combine(FileDownloader.DownloadDir, this.FileName + ".stat");
        }

        public bool CanReassemble()
        {
            // Also true for an empty PartLog, since All holds when there are no elements.
            return PartLog.All(kv => kv.Value != ".");
        }
        
        public static FileStat Get(string statFileName, Abstraction.FileSystemBase fileSystem)
        {
            // Accepts either a bare name or a rooted path, because Path.Combine returns the second
            // argument when it is rooted.
            var path = Path.Combine(FileDownloader.DownloadDir, statFileName);

            if (!fileSystem.FileExists(path))
                return null;
            
            return TypeSerializer.DeserializeFromString<FileStat>(
                fileSystem.FileReadText(path, false, false));
        }

        /// <summary>
        /// Parts are appended in the order PartLog enumerates its keys, into a destination file
        /// that FileMode.Create truncates first.
        /// </summary>
        public void AssembleFileAndMoveToEntryPath(Abstraction.FileSystemBase fileSystem)
        {
            var destDir = Path.GetDirectoryName(DestinationPath);
            fileSystem.DirectoryCreate(destDir);

            using (var destFile = fileSystem.FileOpen(DestinationPath, FileMode.Create))
            {
                foreach (var part in PartLog.Keys)
                {
                    var partPath = GetPartPath(part);

                    using (var partFile = fileSystem.FileOpen(
                        partPath, FileMode.Open))
                    {
                        partFile.CopyTo(destFile);
                        partFile.Close();
                    }
                }
                destFile.Close();
            }
        }

        public void DeleteSelfAndParts(Abstraction.FileSystemBase fileSystem)
        {
            // Missing files are skipped, so this can run more than once on the same stat.
            foreach (var part in PartLog.Keys)
            {
                var partPath = GetPartPath(part);

                if (fileSystem.FileExists(partPath))
                    fileSystem.FileDelete(partPath);
            }

            var selfPath = GetSelfPath();

            if (fileSystem.FileExists(selfPath))
                fileSystem.FileDelete(selfPath);
        }

        public void WriteToDisk()
        {
            // Serialized with ServiceStack's TypeSerializer, the same format that Get reads back.
            var ser = TypeSerializer.SerializeToString(this);

            AppConfig.FileSystem.FileWriteText(GetSelfPath(), ser, false);
        }
    }
}
