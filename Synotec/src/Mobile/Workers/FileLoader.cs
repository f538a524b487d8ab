/*
 * Resolves a URL to a local file path, downloading it in the background when no local copy exists.
 * RequestFilePath returns a cached or on-disk path at once, FAILED for bad or previously failed
 * URLs, or DOWNLOADING after queueing the URI. A caller's callback later receives the final path
 * or FAILED, plus the original URL. Static state links the steps: a URI-to-path cache, a request
 * queue drained by at most MAXTHREADS pool workers, a pending list that keeps a URI from being
 * queued twice, a failed list that refuses later requests, and per-URI callback lists. Downloads
 * are saved in FilesPath under the MD5 of the absolute URI plus an extension taken from the URL or
 * the server's content type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using ServiceStack;
using ServiceStack.Text;

namespace Synotec.Mobile.Workers
{
    public static class FileLoader
    {
        /// <summary>
        /// Number of running workers, changed only under downloaderLock.
        /// </summary>
        private static int downloaderCount = 0;
        private static object downloaderLock = new object();
        /// <summary>
        /// URIs whose download failed for good; RequestFilePath refuses them until AddFileToCache
        /// removes the mark after a successful copy.
        /// </summary>
        private static List<Uri> failedDownloads = new List<Uri>();
        /// <summary>
        /// URIs queued or in progress; Download's finally block removes each one, success or not.
        /// </summary>
        private static List<Uri> pendingDownloads = new List<Uri>();
        /// <summary>
        /// Callbacks waiting on each URI; a worker takes the whole list out and invokes it after
        /// that URI's download.
        /// </summary>
        private static Dictionary<Uri, List<Action<string, string>>> callbacks = new Dictionary<Uri, List<Action<string, string>>>();

        private const int MAXTHREADS = 5;
        public const string FAILED = "FAILED";
        public const string DOWNLOADING = "DOWNLOADING";

        /// <summary>
        /// Concurrency level 1, initial capacity 20.
        /// </summary>
        static private ConcurrentDictionary<Uri, string> cache = new ConcurrentDictionary<Uri, string>(1, 20);
        static ConcurrentQueue<Uri> requestQueue = new ConcurrentQueue<Uri>();

        static FileLoader()
        {
            Initialise();
        }

        /// <summary>
        /// Clears the cache and the queue and resets the worker count; the failed, pending and
        /// callback lists are left as they are.
        /// </summary>
        public static void Initialise()
        {
            cache.Clear();
            Uri ignoreThis = null;
            while (requestQueue.TryDequeue(out ignoreThis)) ;
            downloaderCount = 0;
        }

        public static bool IsAsset(string path)
        {
            if (path == null)
                return false;
            return path.StartsWithIgnoreCase("Assets/");
        }

        public static string GetCustomIconPathIfExists(string iconName)
        {
            var iconPath = GetCustomIconPath(iconName);
            return (iconPath == null || !AppConfig.FileSystem.FileExists(iconPath)) ? null : iconPath;
        }

        /// <summary>
        /// Appends .png unless it is already there in any case; home becomes home.png under
        /// IconsPath, and Home.PNG is kept as is.
        /// </summary>
        public static string GetCustomIconPath(string iconName)
        {
            if (string.IsNullOrEmpty(iconName))
                return null;

            if (!iconName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                iconName += ".png";

            return Path.Combine(AppConfig.IconsPath, iconName);
        }

        /// <summary>
        /// The callback is registered only when the request is queued; any path returned earlier in
        /// this method never invokes it.
        /// </summary>
        public static string RequestFilePath(string url, Action<string, string> callback = null, bool allowRetryOnFailure = false, bool noCache = false)
        {
            if (!url.HasValue())
                return FAILED;

            Uri uri = null;
            try
            {
                uri = new Uri(url);
            }
            catch (Exception)
            {
                return FAILED;
            }

            LogDebug("..requested: " + uri.AbsoluteUri);

            // A URI that failed before is refused without another attempt.
            lock (failedDownloads)
                if (failedDownloads.Any(u => u == uri))
                    return FAILED;

            string p;
            // A cached path counts only if the file still exists; noCache skips this lookup
            // entirely.
            if (!noCache && cache.TryGetValue(uri, out p) && AppConfig.FileSystem.FileExists(p))
                return p;

            string contentExtensioin = GetFileExtension(uri);
            // Destination is the MD5 of the absolute URI in FilesPath plus the found extension,
            // such as <hash>.jpg; a file URI maps to its own local path.
            string dest = contentExtensioin.HasValue() ? "{0}.{1}".Fmt(GetRequestedFilePathForUri(uri), contentExtensioin) : "{0}".Fmt(GetRequestedFilePathForUri(uri));

            if (AppConfig.FileSystem.FileExists(dest))
            {
                if (!noCache)
                    AddToCache(uri, dest);

                return dest;
            }

            // A file URI with nothing at its path cannot be downloaded, so null is returned
            // instead of FAILED.
            if (uri.IsFile)
                return null;

            // A local form file for this URL is copied to the destination, but the form file's own
            // path is returned.
            var filePath = FormEntry.GetFilePathFromUrl(uri.AbsoluteUri);
            if (filePath.HasValue())
            {
                AddFileToCache(uri, filePath, dest, false, noCache);
                return filePath;
            }

            QueueRequest(uri, callback, allowRetryOnFailure, noCache);

            return DOWNLOADING;
        }

        static string GetRequestedFilePathForUri(Uri uri)
        {
            return uri.IsFile ? uri.LocalPath : Path.Combine(AppConfig.FilesPath, uri.AbsoluteUri.MD5());
        }

        /// <summary>
        /// Maps the URL to filePath and copies the file to the URL's usual destination so later
        /// requests find it on disk; invalid URLs and copy errors are swallowed.
        /// </summary>
        public static void AddToCache(string url, string filePath)
        {
            try
            {
                var uri = new Uri(url);
                AddToCache(uri, filePath);
                AddToFilesDirectory(uri, filePath);
            }
            catch
            { }
        }

        static void AddToFilesDirectory(Uri uri, string filePath)
        {
            try
            {
                if (!filePath.HasValue() || !AppConfig.FileSystem.FileExists(filePath))
                    return;

                if (uri.IsFile)
                    return;

                string contentExtensioin = GetFileExtension(uri);
                string dest = contentExtensioin.HasValue() ? "{0}.{1}".Fmt(GetRequestedFilePathForUri(uri), contentExtensioin) : "{0}".Fmt(GetRequestedFilePathForUri(uri));
                AppConfig.FileSystem.FileCopy(filePath, dest);
            }
            catch { }
        }

        /// <summary>
        /// Remove then add, because TryAdd alone would keep an older path for the same URI.
        /// </summary>
        public static void AddToCache(Uri uri, string filePath)
        {
            string p;
            cache.TryRemove(uri, out p);
            cache.TryAdd(uri, filePath);
        }

        public static void ClearCache()
        {
            cache?.Clear();
        }

        /// <summary>
        /// The callback is stored even when the URI is already pending, so the worker handling the
        /// first request notifies later requesters too. The pending check and the enqueue share one
        /// lock, so a URI is queued once.
        /// </summary>
        static void QueueRequest(Uri uri, Action<string, string> callback, bool allowRetryOnFailure, bool noCache)
        {
            if (callback != null)
            {
                lock (callbacks)
                {
                    List<Action<string, string>> l;
                    if (callbacks.TryGetValue(uri, out l))
                        l.Add(callback);
                    else
                        callbacks.Add(uri, new List<Action<string, string>>() { callback });
                }
            }

            lock (pendingDownloads)
            {
                if (pendingDownloads.Any(u => u == uri))
                    return;

                pendingDownloads.Add(uri);
                requestQueue.Enqueue(uri);
            }
            LogDebug("----queued " + GetFileName(uri.AbsoluteUri));

            int downloaderId = 0;
            // A new worker starts only below MAXTHREADS; otherwise a running worker's loop picks
            // up the URI. A worker applies its starting request's allowRetryOnFailure and noCache
            // to every URI it drains.
            lock (downloaderLock)
            {
                if (downloaderCount >= MAXTHREADS)
                    return;

                downloaderCount++;
                downloaderId = downloaderCount;
            }

            // The count is decremented in finally, so an exception in the loop still frees a
            // worker slot.
            ThreadPool.QueueUserWorkItem(a =>
            {
                try
                {
                    RunFileDownloader(downloaderId, allowRetryOnFailure, noCache);
                }
                catch (Exception e)
                {
                    LogDebug("ThreadPool.QueueUserWorkItem: " + e.Message);
                }
                finally
                {
                    lock (downloaderLock)
                    {
                        downloaderCount--;
                    }
                }
        }
            );
        }

        /// <summary>
        /// Log helper returning the text between the last '/' and the last '.'; .../img/photo.jpg
        /// gives photo, while .../img/photo, with no dot, gives phot.
        /// </summary>
        static string GetFileName(string uri)
        {
            try {
                if (uri.Length == 0)
                    return "null";
                int startIndex = uri.LastIndexOf("/") + 1;
                int endIndex = uri.LastIndexOf(".");
                if (endIndex == -1 || endIndex <= startIndex)
                    endIndex = uri.Length - 1;
                return uri.Substring(startIndex, endIndex - startIndex);
            } catch 
            {
                return "GetFilename broke :(";
            }
        }

        /// <summary>
        /// Streams the response in 1 MB chunks into &lt;dest&gt;.tmp, then copies it to the
        /// destination and deletes the temp file, so a partial download never sits at the final
        /// path.
        /// </summary>
        static bool Download(Uri uri, string toFilePath, bool allowRetryOnFailure, bool noCache)
        {
            LogDebug("----dwnld " + GetFileName(uri.AbsoluteUri));
            try
            {
                string temp = toFilePath + ".tmp";

                const int bufferSize = 1024 * 1024;
                var wd = new WebDownload(30000);
                wd.Headers.Add("User-Agent: Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36");
                using (Stream stream = wd.OpenRead(uri))
                {
                    using (Stream destination = AppConfig.FileSystem.FileOpen(temp, FileMode.Create))
                    {
                        var buffer = new byte[bufferSize];
                        int bytesRead;
                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                            destination.Write(buffer, 0, bytesRead);
                        destination.Flush();
                        destination.Close();
                    }
                }

                AddFileToCache(uri, temp, toFilePath, true, noCache);
                return true;
            }
            catch (Exception e)
            {
                LogDebug(string.Format("Problem with {0}: {1}", uri, e.Message));

                // On a not-found error, a form file stored locally for this URL is used before the
                // download counts as failed.
                if (e.IsNotFound())
                {
                    // maybe we already have a local copy of this file
                    var filePath = FormEntry.GetFilePathFromUrl(uri.AbsoluteUri);
                    if (filePath.HasValue())
                    {
                        AddFileToCache(uri, filePath, toFilePath, false, noCache);
                        return true;
                    }
                }

                // The URI is not marked failed when retries are allowed or it is already marked.
                // It is also spared when it contains the name stem (the text before the first dot)
                // of a file still pending upload, so it can be requested again later.
                if (allowRetryOnFailure || failedDownloads.Any(u => u == uri))
                    return false;

                if (FileUploader.GetPendingUploadFiles().Any(f => uri.AbsoluteUri.Contains(Path.GetFileName(f).Split('.').First())))
                    return false;

                lock (failedDownloads)
                    failedDownloads.Add(uri);

                return false;
            }
            finally
            {
                // Removed from pending in every outcome, so a later request can queue the URI
                // again.
                lock (pendingDownloads)
                    pendingDownloads.Remove(uri);
            }
        }

        /// <summary>
        /// Replaces any file at toPath with a copy of fromPath and optionally deletes the source,
        /// the temp file after a download. It then clears the URI's failed mark and caches toPath
        /// unless noCache.
        /// </summary>
        static void AddFileToCache(Uri uri, string fromPath, string toPath, bool deleteFrom, bool noCache)
        {
            if (AppConfig.FileSystem.FileExists(toPath))
                AppConfig.FileSystem.FileDelete(toPath);

            AppConfig.FileSystem.FileCopy(fromPath, toPath);
            if (deleteFrom)
                AppConfig.FileSystem.FileDelete(fromPath);

            lock (failedDownloads)
                failedDownloads.RemoveAll(u => u == uri);

            if (!noCache)
                AddToCache(uri, toPath);
        }

        /// <summary>
        /// Drains the shared queue until it is empty. Each URI is downloaded, then its callbacks
        /// are removed under lock and invoked outside it with the destination path or FAILED and
        /// the original URL string.
        /// </summary>
        static void RunFileDownloader(int downloaderId, bool allowRetryOnFailure, bool noCache)
        {
            LogDebug("________start " + downloaderId.ToString());
            try
            {
                Uri result = null;
                while (requestQueue.TryDequeue(out result))
                {
                    if (result == null)
                        break;

                    string contentExtensioin = GetFileExtension(result);
                    string dest = contentExtensioin.HasValue() ? "{0}.{1}".Fmt(GetRequestedFilePathForUri(result), contentExtensioin) : "{0}".Fmt(GetRequestedFilePathForUri(result));
                    var success = Download(result, dest, allowRetryOnFailure, noCache);

                    List<Action<string, string>> uriCallbacks = null;
                    lock (callbacks)
                    {
                        if (callbacks.ContainsKey(result))
                        {
                            uriCallbacks = callbacks[result];
                            callbacks.Remove(result);
                        }
                    }

                    if (uriCallbacks.HasValues())
                        foreach (var cb in uriCallbacks)
                            cb?.Invoke(success ? dest : FAILED, result.OriginalString);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CRITICAL: should have never happened {0}", e);
            }
            LogDebug("________end  " + downloaderId.ToString());
        }

        /// <summary>
        /// Returns an extension without the dot, for http and https only. It first tries the path's
        /// extension, with any query cut off, if it is a known MIME key. Otherwise it asks the
        /// server with HEAD, falling back to GET on a WebException, and maps the Content-Type back
        /// to a key; an unknown type gives null, and other errors give an empty string.
        /// </summary>
        private static string GetFileExtension(Uri httpUri)
        {
            try
            {
                if (httpUri == null || !httpUri.Scheme.In(Uri.UriSchemeHttp, Uri.UriSchemeHttps))
                    return string.Empty;

                string contentType = string.Empty;
                string ext = Path.GetExtension(SharedUtils.ToValidFileName(httpUri.ToString()))?.Split('?')?[0]?.Replace(".", "");
                if (ext.HasValue() && SharedUtils.MimeTypes.FirstOrDefault(x => x.Key.FastEqualsIgnoreCase(ext, caseSensitive: false)).Key != null)
                    return ext;

                var uriStr = httpUri.ToString();

                try
                {
                    uriStr.HeadFromUrl(accept: "*/*", responseFilter: r => contentType = r.ContentType);
                }
                catch (WebException)
                {
                    uriStr.GetStringFromUrl(accept: "*/*", responseFilter: r => contentType = r.ContentType);
                }
                
                return contentType.HasValue() ? SharedUtils.MimeTypes.FirstOrDefault(x => x.Value.FastEqualsIgnoreCase(contentType, caseSensitive: false)).Key : contentType;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        static void LogDebug(string message)
        {
            AppConfig.Logger.Debug(message, location: nameof(LogDebug));
        }
    }
}
