/*
 * Resolves image URLs to local files and downloads remote images in the background on at most five
 * thread-pool workers. RequestImagePath answers at once with a cached or on-disk path, FAILED or
 * DOWNLOADING. In the DOWNLOADING case it adds the URI to a shared queue and pending list, and
 * starts a worker if a slot is free. Workers drain the queue and save each file under a name made
 * from the MD5 of the URI. They then record the file in the in-memory cache and invoke every
 * callback registered for that URI. URIs whose download failed are kept in a static list and
 * refused until they are loaded some other way or the process restarts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Synotec.Common.ServiceInterface;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;
using ServiceStack;
using ServiceStack.Text;

namespace Synotec.Mobile.Workers
{
    public static class ImageLoader
    {
        /// <summary>
        /// Number of workers currently running; QueueRequest and the worker's finally block change
        /// it only under downloaderLock.
        /// </summary>
        private static int downloaderCount = 0;
        private const int MAXTHREADS = 5;
        /// <summary>
        /// FAILED and DOWNLOADING are returned in place of a path, so callers must compare against
        /// them before using the result as a file name.
        /// </summary>
        public const string FAILED = "FAILED";
        public const string DOWNLOADING = "DOWNLOADING";

        private static object downloaderLock = new object();
        private static List<Uri> failedDownloads = new List<Uri> { }; //these ones will never be downloaded (unless app is restarted)
        private static List<Uri> pendingDownloads = new List<Uri> { }; //these ones are currently been requested, so don't request them again
        /// <summary>
        /// Callbacks waiting for each URI, guarded by locking the dictionary itself; QueueRequest
        /// fills it and RunPicDownloader empties a URI's entry once its download ends.
        /// </summary>
        private static Dictionary<Uri, List<Action<string, string>>> callbacks = new Dictionary<Uri, List<Action<string, string>>> { };

        /// <summary>
        /// Maps each URI to its local file; concurrency level 1 and initial capacity 20 only size
        /// the dictionary and do not limit how many entries it holds.
        /// </summary>
        static ConcurrentDictionary<Uri, string> cache = new ConcurrentDictionary<Uri, string>(1, 20);
        /// <summary>
        /// A URI is enqueued only while it is also added to pendingDownloads, so the same URI is
        /// not queued twice at once.
        /// </summary>
        static ConcurrentQueue<Uri> requestQueue = new ConcurrentQueue<Uri>();
        private static MD5CryptoServiceProvider checksum = new MD5CryptoServiceProvider();

        static ImageLoader()
        {
            ImageLoader.Initialise();
        }

        /// <summary>
        /// Empties the cache and the queue and sets the worker count to zero; it leaves
        /// failedDownloads, pendingDownloads and callbacks as they are.
        /// </summary>
        public static void Initialise()
        {
            cache.Clear();
            Uri dummy;
            while (requestQueue.TryDequeue(out dummy)) ;
            downloaderCount = 0;
        }

        /// <summary>
        /// Maps 0–15 to a lowercase ASCII hex digit: 0x30 is '0' and 0x61 is 'a', so 10 gives 'a'
        /// and 15 gives 'f'.
        /// </summary>
        static int Hex(int v)
        {
            if (v < 10) return 0x30 + v;
            return 0x61 + v - 10;
        }

        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the UTF-8 bytes, used as the file name for
        /// downloaded images.
        /// </summary>
        internal static string MD5(this string input)
        {
            byte[] hash;
            // one hasher for every thread: the list workers and the image loaders hash at once
            lock (checksum)
                hash = checksum.ComputeHash(Encoding.UTF8.GetBytes(input));
            char[] array = new char[32];
            for (int i = 0; i < 16; i++)
            {
                // Each byte yields two characters, high nibble first: 0xAF gives 10, so 'a', then
                // 15, so 'f'.
                array[i * 2] = (char)Hex(hash[i] >> 4);
                array[i * 2 + 1] = (char)Hex(hash[i] & 0xf);
            }
            return new string(array);
        }

        /// <summary>
        /// Get local path to a custom icon by name if it exists.
        /// </summary>
        public static string GetCustomIconPathIfExists(string iconName)
        {
            string filepath = GetCustomIconPath(iconName);
            // Null when the name is empty or the file is not on disk.
            return filepath == null || !AppConfig.FileSystem.FileExists(filepath)
                ? null
                : filepath;
        }

        /// <summary>
        /// Get the local path for a custom icon by name.
        /// </summary>
        public static string GetCustomIconPath(string iconName)
        {
            // Appends ".png" unless the name already ends with it in any case, so "logo" and
            // "logo.PNG" both resolve inside IconsPath.
            if (string.IsNullOrEmpty(iconName)) return null;
            if (!iconName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                iconName += ".png";

            return Path.Combine(AppConfig.IconsPath, iconName);
        }

        /// <summary>
        /// Returns FAILED for an empty, unparsable or previously failed URL, and a local path when
        /// the image is cached or on disk. Returns null for a file URI whose file is missing, and
        /// otherwise DOWNLOADING after queuing. The callback is kept only in the DOWNLOADING case
        /// and later receives the path or FAILED plus the URL.
        /// </summary>
        public static string RequestImagePath(string url, Action<string, string> callback = null, bool allowRetryOnFailure = false)
        {
            if (!url.HasValue())
                return FAILED;

            // Uri.IsWellFormedUriString? -- .net core has issues with this when the uri has a space, but rest fine...
            Uri uri = null;
            try { uri = new Uri(url); } catch (Exception ex) { return FAILED; }
            LogDebug("..requested: " + uri.AbsoluteUri );

            lock (failedDownloads)
            {
                if (failedDownloads.Any(u => u == uri))
                    return FAILED;
            }

            string picPath;
            // Cache entries are checked against the disk, so a deleted file falls through to the
            // path lookup below.
            if (cache.TryGetValue(uri, out picPath) && AppConfig.FileSystem.FileExists(picPath))
                return picPath;

            string ext = GetFileExtension(uri);
            string path = ext.HasValue()
                ? string.Format("{0}.{1}", GetPicPathForUri(uri), ext)
                : GetPicPathForUri(uri);

            if (AppConfig.FileSystem.FileExists(path))
            {
                AddToCache(uri, path);
                return path;
            }

            //local images should never be in queue and local images should already
            //be fully resolved, so no need to add local images to cached, so
            //just return path that was built
            if (uri.IsFile)
                return null;

            QueueRequest(uri, callback, allowRetryOnFailure);
            return DOWNLOADING;
        }

        /// <summary>
        /// File URIs map to their own local path and all others to a hashed name in ImagesPath, so
        /// the same URL always maps to the same file.
        /// </summary>
        private static string GetPicPathForUri(Uri uri)
        {
            return uri.IsFile
                ? uri.LocalPath
                : Path.Combine(AppConfig.ImagesPath, MD5(uri.AbsoluteUri));
        }

        /// <summary>
        /// URLs that the Uri constructor rejects are ignored.
        /// </summary>
        public static void AddToCache(string url, string picPath)
        {
            try
            {
                AddToCache(new Uri(url), picPath);
            }
            catch { } //not a well formed url
        }

        public static void AddToCache(Uri uri, string picPath)
        {
            string temp;
            // Remove then add, so an existing entry is replaced with the new path.
            cache.TryRemove(uri, out temp);
            cache.TryAdd(uri, picPath);
        }

        public static void ClearCache()
        {
            cache?.Clear();
        }

        /// <summary>
        /// The callback is registered before the pending check, so a caller asking for a URI
        /// already being downloaded is still notified when that download finishes.
        /// </summary>
        private static void QueueRequest(Uri uri, Action<string, string> callback, bool allowRetryOnFailure)
        {
            if (callback != null)
            {
                lock (callbacks)
                {
                    List<Action<string, string>> cbs;
                    if (callbacks.TryGetValue(uri, out cbs))
                        cbs.Add(callback);
                    else
                    {
                        cbs = new List<Action<string, string>> { callback };
                        callbacks.Add(uri, cbs);
                    }
                }
            }

            lock (pendingDownloads)
            {
                if (pendingDownloads.Any(u => u == uri))
                    return;

                pendingDownloads.Add(uri);
                requestQueue.Enqueue(uri);
            }
            LogDebug("----queued " + ImageName(uri.AbsoluteUri));
            int downloaderId = 0;
            lock (downloaderLock)
            {
                // With five workers running, the URI stays in the queue and one of the running
                // workers picks it up.
                if (downloaderCount >= MAXTHREADS)
                    return;

                downloaderId = ++downloaderCount;
            }

            // The worker receives allowRetryOnFailure from the request that started it and passes
            // it to Download for every URI it dequeues.
            ThreadPool.QueueUserWorkItem(a =>
            {
                try
                {
                    RunPicDownloader(downloaderId, allowRetryOnFailure);
                }
                catch (Exception ex)
                {
                    LogDebug("ThreadPool.QueueUserWorkItem: " + ex.Message);
                }
                finally
                {
                    // The decrement sits in finally so the slot is freed even when the worker
                    // throws.
                    lock (downloaderLock)
                    {
                        --downloaderCount;
                    }
                }
            });
        }

        /// <summary>
        /// Short name for log lines: the text between the last '/' and the last '.', e.g. "photo"
        /// for ".../img/photo.png"; any exception yields a fixed string.
        /// </summary>
        private static string ImageName(string uri)
        {
            try
            {
                if (uri.Length <= 0)
                    return "null";

                int nStart = uri.LastIndexOf("/") + 1;
                int nEnd = uri.LastIndexOf(".");
                if (nEnd == -1 || nEnd <= nStart)
                    nEnd = uri.Length - 1;

                return uri.Substring(nStart, nEnd - nStart);
            }
            catch
            {
                return "ImageName broke :(";
            }
        }

        /// <summary>
        /// Returns true when a file now exists at toFilePath; on every exit it removes the URI from
        /// pendingDownloads so it can be queued again.
        /// </summary>
        private static bool Download(Uri uri, string toFilePath, bool allowRetryOnFailure)
        {
            LogDebug("----dwnld "  + ImageName(uri.AbsoluteUri));

            try
            {
                // filelocks will prevent a failed download and
                // common workaround is to download to temp file
                // then move it after success which this does
                string tempPath = toFilePath + ".tmp";

                var req = new WebDownload(30000);
                req.Headers.Add("User-Agent: Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36");
                using (var stream = req.OpenRead(uri))
                using (var fileStream = AppConfig.FileSystem.FileOpen(tempPath, FileMode.Create))
                {
                    // Copies the response in 1 MB chunks.
                    var buffer = new byte[1024 * 1024]; //1mb
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) != 0)
                        fileStream.Write(buffer, 0, n);
                    fileStream.Flush();
                    fileStream.Close();
                }

                // Moves the finished temp file into place and deletes the temp copy.
                AddFileToCache(uri, tempPath, toFilePath, deleteFrom: true);
                return true;
            }
            catch (Exception ex)
            {
                LogDebug($"Problem with {uri}: {ex.Message}");

                // On not-found, a local file path that FormEntry knows for this URL, if any, is
                // copied into place instead of failing.
                if (ex.IsNotFound())
                {
                    var localPath = FormEntry.GetFilePathFromUrl(uri.AbsoluteUri);
                    if (localPath.HasValue())
                    {
                        AddFileToCache(uri, localPath, toFilePath, deleteFrom: false);
                        return true;
                    }
                }

                // The URI is not marked failed when retries are allowed, when it is already
                // marked, or when a pending upload's file name up to its first dot appears in the
                // URI, so such URIs can be requested again.
                if (allowRetryOnFailure || failedDownloads.Any(u => u == uri) || FileUploader.GetPendingUploadFiles().Any(f => uri.AbsoluteUri.Contains(Path.GetFileName(f).Split('.')[0])))
                    return false;

                lock (failedDownloads)
                {
                    failedDownloads.Add(uri);
                }
                return false;
            }
            finally
            {
                //unqueue request
                lock (pendingDownloads)
                {
                    pendingDownloads.Remove(uri);
                }
            }
        }

        /// <summary>
        /// Deletes any existing target, copies fromPath to toPath, optionally deletes fromPath,
        /// then clears the URI from failedDownloads and records toPath in the cache.
        /// </summary>
        private static void AddFileToCache(Uri uri, string fromPath, string toPath, bool deleteFrom)
        {
            //copy file to new location and verify it was copied
            if (AppConfig.FileSystem.FileExists(toPath))
                AppConfig.FileSystem.FileDelete(toPath);

            // use .copy because .move can result in soft locks.
            AppConfig.FileSystem.FileCopy(fromPath, toPath);
            if (deleteFrom)
                AppConfig.FileSystem.FileDelete(fromPath);

            //remove from failed downloads (if it exists there)
            lock (failedDownloads)
            {
                failedDownloads.RemoveAll(u => u == uri);
            }
            AddToCache(uri, toPath);
        }

        /// <summary>
        /// Dequeues until the queue is empty, so one worker may serve URIs queued by several
        /// requests; the path is built the same way as in RequestImagePath so both agree on the
        /// file name.
        /// </summary>
        private static void RunPicDownloader(int downloaderId, bool allowRetryOnFailure)
        {
            LogDebug("________start " + downloaderId);
            try
            {
                Uri uri = null;
                while (requestQueue.TryDequeue(out uri))
                {
                    if (uri == null)
                        break;

                    string ext = GetFileExtension(uri);
                    string path = ext.HasValue()
                        ? string.Format("{0}.{1}", GetPicPathForUri(uri), ext)
                        : GetPicPathForUri(uri);

                    bool success = Download(uri, path, allowRetryOnFailure);
                    lock (callbacks)
                    {
                        if (callbacks.ContainsKey(uri))
                        {
                            foreach (var c in callbacks[uri])
                            {
                                // Each callback gets the file path or FAILED plus the URL string
                                // as first given; the list is then removed, so each callback runs
                                // once.
                                c?.Invoke(success ? path : ImageLoader.FAILED, uri.OriginalString);
                            }
                            callbacks.Remove(uri);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("CRITICAL: should have never happened {0}", ex);
            }

            LogDebug("________end  " + downloaderId);
        }

        /// <summary>
        /// Returns an extension without its dot for http and https URIs, and empty for other
        /// schemes or on error.
        /// </summary>
        private static string GetFileExtension(Uri httpUri)
        {
            try
            {
                if (httpUri == null ||
                    !SharedUtils.In(httpUri.Scheme, new[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps }))
                {
                    return string.Empty;
                }

                string contentType = string.Empty;
                string ext = Path.GetExtension($"{httpUri}")?.Split('?')?[0]?.Replace(".", "");

                // The extension is kept only if it matches a MimeTypes key, ignoring case.
                if (ext.HasValue() && SharedUtils.MimeTypes.FirstOrDefault(x => x.Key.FastEqualsIgnoreCase(ext)).Key != null)
                    return ext;

                $"{httpUri}".HeadFromUrl(
                    accept: "*/*",
                    responseFilter: response => contentType = response.ContentType
                );

                // Otherwise the content type from a HEAD request is mapped back to its MimeTypes
                // key.
                return contentType.HasValue()
                    ? SharedUtils.MimeTypes.FirstOrDefault(x => x.Value.FastEqualsIgnoreCase(contentType)).Key
                    : contentType;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        private static void LogDebug(string message)
        {
            AppConfig.Logger.Debug(nameof(ImageLoader), message);
        }
    }
}
