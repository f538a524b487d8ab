/*
 * Uploads diagnostic state from the device to the API service in response to a dump request
 * string. UploadAppState picks one of three paths from the form of the request. It can re-send
 * whole entries through the transfer scheduler, send a list of named files under the app root, or
 * send database copies, a directory listing and optionally every instance.xml. Direct uploads go
 * through UploadFile, which posts one file and logs rather than throws on failure, so a failed
 * file does not stop the ones after it. Remote names start with a provider-user-device prefix.
 */
using Android.App;
using Newtonsoft.Json;
using ServiceStack;
using ServiceStack.ServiceClient.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Synotec.Common;
using Synotec.Mobile.Models;
using Synotec.Mobile.Workers;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Mobile;

namespace Synotec.Mobile
{
    public static class SupportUtils
    {
        public static List<string> CloneSkipDirs = new List<string>()
        {
            "/.cache", 
            "/datasources", 
            "/uploads"
        };

        public static void UploadAppState(string dumpRequest, string userDbPath, string appDbPath)
        {
            // A request with no value does nothing.
            if (!dumpRequest.HasValue())
                return;

            // Example: provider 7, user 42 and a device id give "7-42-<device id>-"; every direct
            // remote name starts with this.
            string fileNameRoot =
                string.Format("{0}-{1}-{2}-", AppConfig.Provider.Id, AppConfig.User.Id, AppConfig.User.DeviceIdPlain);

            //|RETRIEVEENTRY:guid1|guid2|guid3|guid4
            if (dumpRequest.StartsWith("RETRIEVEENTRY:"))
            {
                UploadEntryFiles(dumpRequest);
            }
            else if (dumpRequest.Contains("|"))
            {
                // The RETRIEVEENTRY: prefix is tested first because an entry request such as
                // "RETRIEVEENTRY:a|b" also contains "|".
                UploadSpecifiedFiles(dumpRequest, fileNameRoot);
            }
            else
            {
                // Any other non-empty request, including RETRIEVEALLINSTANCEXMLS, sends the app
                // info bundle.
                UploadAppInfo(dumpRequest, fileNameRoot, userDbPath, appDbPath);
            }
        }

        private static void UploadAppInfo(string dumpRequest, string fileNameRoot, 
            string userDbPath, string appDbPath)
        {
            // Each database is sent from the ".copy" file beside it, under the database's own file
            // name.
            var remoteLogFileName = fileNameRoot + Path.GetFileName(userDbPath);
            UploadFile(userDbPath + ".copy", remoteLogFileName);

            // Replace swaps every "ldb" in the whole path, e.g. "/app/user.ldb" becomes
            // "/app/user.db"; that file is sent only if it exists.
            var liteDbFile = userDbPath.Replace("ldb", "db");
            if (AppConfig.FileSystem.FileExists(liteDbFile))
                UploadFile(liteDbFile, remoteLogFileName.Replace("ldb", "db"));

            remoteLogFileName = fileNameRoot + Path.GetFileName(appDbPath);
            UploadFile(appDbPath + ".copy", remoteLogFileName);

            liteDbFile = appDbPath.Replace("ldb", "db");
            if (AppConfig.FileSystem.FileExists(liteDbFile))
                UploadFile(liteDbFile, remoteLogFileName.Replace("ldb", "db"));
            
            var entryPaths = new List<string>();
            string dirlist = AppConfig.FileSystem.AppRoot + "\n";
            // The listing indents two spaces per depth level and marks directories with a leading
            // "/"; instance.xml paths are gathered along the way for the optional upload below.
            DirRecurse(AppConfig.FileSystem.AppRoot,
                (l, f) =>
                {
                    dirlist += new string(' ', l*2) + Path.GetFileName(f) + "\n";

                    if (Path.GetFileName(f) == "instance.xml")
                        entryPaths.Add(f);
                },
                (l, d) =>
                {
                    dirlist += new string(' ', l*2) + "/" + Path.GetFileName(d) + "\n";
                });

            // The listing goes through a temp file because UploadFile posts from a path; the temp
            // file is removed once the upload call returns.
            string tempPath = Path.Combine(AppConfig.FileSystem.TempFilesRoot, "dirlisting.txt");
            AppConfig.FileSystem.FileWriteText(tempPath, dirlist, false);
            remoteLogFileName = fileNameRoot + "dirlisting.txt";
            UploadFile(tempPath, remoteLogFileName);
            AppConfig.FileSystem.FileDelete(tempPath);
                
            // Matched case-insensitively. Each instance.xml is named after its parent directory,
            // e.g. ".../abc/instance.xml" is sent as prefix + "entries__abc__instance.xml".
            if (dumpRequest.FastEqualsIgnoreCase("RETRIEVEALLINSTANCEXMLS"))
            {
                foreach (var entryXmlPath in entryPaths)
                {
                    remoteLogFileName = fileNameRoot + "entries__"
                        + Path.GetFileName(Path.GetDirectoryName(entryXmlPath))
                        + "__instance.xml";
                    UploadFile(entryXmlPath, remoteLogFileName);
                }
            }
        }

        private static void UploadSpecifiedFiles(string dumpRequest, string fileNameRoot)
        {
            string[] paths = dumpRequest.Substring(dumpRequest.IndexOf("|") + 1).Split('|');

            foreach (string path in paths)
            {
                //[app root]/[filename]
                string fullPath = Path.Combine(AppConfig.FileSystem.AppRoot, path);

                // Paths that resolve outside the app root, such as ones climbing out with "..",
                // are skipped.
                if (!IsWithinAppRoot(fullPath))
                    continue;

                // The first path segment is dropped and the remaining separators become "__", so
                // "logs/sub/app.log" gives prefix + "sub__app.log". With no "/", IndexOf returns
                // -1 and the whole path is kept.
                string remoteFileName = fileNameRoot + path.Substring(path.IndexOf("/") + 1).Replace("/", "__");

                string localFileName = Path.GetFileName(fullPath);
                // A name starting with "*" stands for a whole directory. The pattern is cut from
                // the remote name, leaving the prefix to which each listed file's name is
                // appended. The pattern only decides the boolean passed to DirectoryList, which is
                // true just for "*.*".
                if (localFileName.StartsWith("*"))
                {
                    remoteFileName = remoteFileName.Replace(localFileName, string.Empty);
                    var dirfiles = AppConfig.FileSystem.DirectoryList(Path.GetDirectoryName(fullPath), localFileName == "*.*");

                    if (dirfiles != null)
                    {
                        foreach (var dirfile in dirfiles)
                        {
                            var remotefile = remoteFileName + Path.GetFileName(dirfile);
                            UploadFile(dirfile, remotefile);
                        }
                    }
                }
                else
                {
                    UploadFile(fullPath, remoteFileName);
                }
            }
        }

        private static bool IsWithinAppRoot(string fullPath)
        {
            var appRoot = AppConfig.FileSystem.AppRoot;
            // An empty app root stands for the current directory. Trimming and then appending one
            // separator means "/data/app" doesn't accept "/data/app2/x".
            var root = Path.GetFullPath(string.IsNullOrEmpty(appRoot) ? "." : appRoot)
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // Both sides are fully resolved before the ordinal, case-sensitive prefix test.
            return Path.GetFullPath(fullPath).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Depth-first: a directory's files are reported before its subdirectories, and each
        /// subdirectory is announced before its contents, which get a level one higher.
        /// </summary>
        static void DirRecurse(string sDir, Action<int, string> fileAction, Action<int, string> dirAction, int recurseLevel = 0)
        {
            try
            {
                var files = Directory.GetFiles(sDir);
                foreach (string f in files)
                    fileAction(recurseLevel, f);

                string[] dirs = Directory.GetDirectories(sDir);
                foreach (string d in dirs)
                {
                    dirAction(recurseLevel, d);
                    DirRecurse(d, fileAction, dirAction, recurseLevel + 1);
                }
            }
            catch (Exception ex)
            {
                // A failure is reported through fileAction as an error line so it shows up in the
                // listing; the parent call then carries on with its next subdirectory.
                fileAction(recurseLevel, "ERROR: " + ex.Message + "\n");
            }
        }
        
        /// <summary>
        /// The path is files/{transfer type}/{remote name}, with the access key and provider id as
        /// query values.
        /// </summary>
        private static string _filesUrl = "files/{0}/{1}?accesskey={2}&providerid={3}";
  
        private static void UploadFile(string fromFilePath, string toFileName)
        {
            try
            {
                var url = AppConfig.Settings.ApiServiceUrl +
                          string.Format(_filesUrl, TransferType.AppStateUp, toFileName, ServiceAccess.MakeAccessKey(AppConfig.Provider.Id), AppConfig.Provider.Id);
                // Only the part before "?" is logged, which keeps the access key out of the log.
                AppConfig.Logger.Debug(url.Split('?')[0]);

                var request = new JsonServiceClient { Timeout = new TimeSpan(0, 0, 30) };

                using (var fileStream = AppConfig.FileSystem.FileOpen(fromFilePath, FileMode.Open))
                {
                    var response = request.PostFile<FileTxResponse>(url, fileStream, toFileName, "application/octet-stream");
                    fileStream.Close();

                    // An error code in the response is logged, and transport errors arrive as
                    // exceptions in the catch below; neither is rethrown.
                    if (response != null && response.ResponseStatus != null && response.ResponseStatus.ErrorCode != null)
                    {
                        AppConfig.Logger.Error("WebServiceCaller.UploadFile", 
                            new Exception(response.ResponseStatus.ErrorCode + ": " + response.ResponseStatus.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("WebServiceCaller.UploadFile", ex);
            }
        }

        private static void UploadEntryFiles(string dumpRequest)
        {
            // Each id after the prefix is parsed and non-GUID pieces are skipped; an exception for
            // one entry is swallowed so the remaining entries still go.
            var entryIds = dumpRequest.Replace("RETRIEVEENTRY:", string.Empty).Split('|');
            foreach (var strEntryId in entryIds)
            {
                try
                {
                    Guid entryId;
                    if (!Guid.TryParse(strEntryId, out entryId))
                        continue;

                    var entryDataPath = FormEntry.GetDataDirectory(entryId);
                    TransferScheduler.EntryFileUpload(FormEntry.GetFileList(entryId, false),
                        entryId, AppConfig.Provider.Id, entryDataPath, 2);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void UploadMissingFiles(List<MissingFileRequest> missingFileRequests)
        {
            // The try wraps the whole loop, so here one exception abandons all remaining requests.
            try
            {
                foreach (var request in missingFileRequests.Where(r => r.FileNames.HasValues()))
                {
                    var entryPath = FormEntry.GetDataDirectory(request.EntryId);
                    TransferScheduler.EntryFileUpload(request.FileNames, request.EntryId,
                         AppConfig.Provider.Id, entryPath, 2);

                    // A request's file names are recorded as completed only after its upload was
                    // scheduled without throwing.
                    AppConfig.User.CompletedFileRequests.AddRange(request.FileNames);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
