/*
 * Gives platform file-system classes shared default behaviour for per-user folders, directories,
 * archives and file reads and writes, with optional encryption through AppConfig.Crypto.
 * Subclasses set the root paths through the protected setters, and each member is virtual so a
 * platform can replace it. Text is written and read as UTF-16 unless a server file asks for
 * AppConfig.ServerTextFileEncoding. Most reads and writes retry a few times with 100 ms pauses
 * when an IOException occurs, so a file briefly held by another handle does not fail at once.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.Utils;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Synotec.Mobile.Abstraction
{
    public abstract class FileSystemBase
    {

        /// <summary>
        /// A non-positive id clears UserRoot and always resets database connections; a positive id
        /// switches to a per-user subfolder of AppRoot.
        /// </summary>
        public virtual void SetUserRoot(int userId)
        {
            if (userId <= 0)
            {
                this.UserRoot = null;
                DbHelper.ResetConnections();
            }
            else
            {
                // Keeping the previous root lets connections be reset only when the user folder
                // really changes; the first call moves from null, so it always resets. For
                // example, AppRoot "/app" with userId 42 gives "/app/42".
                var prevRoot = this.UserRoot;
                this.UserRoot = System.IO.Path.Combine(this.AppRoot, userId.ToString());
                // Creating the folder before any connection is reset means later database access
                // finds the user folder already in place.
                this.DirectoryCreate(this.UserRoot);
                if (prevRoot != this.UserRoot)
                {
                    DbHelper.ResetConnections();
                }
            }
        }

        public string AppRoot { get; protected set; }
        public string UserRoot { get; protected set; }
        public string TempFilesRoot { get; protected set; }
        public string AppRecordingRoot { get; protected set; }

        public virtual void DirectoryCreate(string dirPath)
        {
            if (!System.IO.Directory.Exists(dirPath))
                System.IO.Directory.CreateDirectory(dirPath);
        }

        public virtual void DirectoryMove(string fromPath, string toPath) 
        {
            if (System.IO.Directory.Exists(fromPath))
                System.IO.Directory.Move(fromPath, toPath);
        }

        /// <summary>
        /// Deletes recursively, so all files and subfolders go; a missing directory is silently
        /// ignored.
        /// </summary>
        public virtual void DirectoryDelete(string dirPath)
        {
            if (System.IO.Directory.Exists(dirPath))
                System.IO.Directory.Delete(dirPath, true);
        }
        public virtual string[] DirectoryList(string dirPath, bool recurse = false)
        {
            // Callers get null, not an empty array, when the directory is missing, and must check
            // for it.
            if (!System.IO.Directory.Exists(dirPath)) return null;
            return recurse ? System.IO.Directory.GetFiles(dirPath, "*.*", System.IO.SearchOption.AllDirectories) : System.IO.Directory.GetFiles(dirPath);
        }
        public virtual void DirectoryCreateArchive(string sourcePath, string targetPath)
        {
            // Passing false for the base directory puts the folder's contents at the root of the
            // zip, not inside a folder named after it.
            System.IO.Compression.ZipFile.CreateFromDirectory(sourcePath, targetPath, CompressionLevel.Fastest, false);
        }

        public virtual bool FileExists(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }
        public virtual void FileDelete(string filePath)
        {
            System.IO.File.Delete(filePath);
        }
        /// <summary>
        /// Opening in Open mode uses the default access and sharing; any other mode opens
        /// write-only while still letting other handles read.
        /// </summary>
        public virtual FileStream FileOpen(string filePath, FileMode mode)
        {
            var tries = 0;
            while (true)
            {
                try
                {
                    if (mode == FileMode.Open)
                    {
                        return System.IO.File.Open(filePath, mode);
                    }
                    else
                    {
                        return System.IO.File.Open(filePath, mode, FileAccess.Write, FileShare.Read);
                    }
                }
                catch(System.IO.IOException)
                {
                    // Only IOException is retried: five retries after the first attempt make six
                    // attempts in all, with about 500 ms of pauses, before the exception is
                    // rethrown.
                    if (tries < 5)
                    {
                        tries++;
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public virtual string FileReadText(string filePath, bool IsEncrypted, bool isServerFile = false)
        {
            // Non-server text uses UTF-16, matching what FileWriteText writes; the encrypted
            // branch ignores this encoding and leaves decoding to the crypto object.
            var encoding = isServerFile ? AppConfig.ServerTextFileEncoding : Encoding.Unicode;
            short tries = 0;
            while (true)
            {
                try
                {
                    if (!IsEncrypted)
                    {
                        return System.IO.File.ReadAllText(filePath, encoding);
                    }
                    else
                    {
                        using (var fs = System.IO.File.OpenRead(filePath))
                            return AppConfig.Crypto.DecryptTextFile(fs);
                    }
                }
                catch (System.IO.IOException)
                {
                    // Three retries follow the first attempt, so four reads are tried before the
                    // IOException escapes.
                    if (tries < 3)
                    {
                        tries++;
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Same retry scheme as FileReadText: an encrypted file is decrypted from a stream, and a
        /// plain file is returned as its raw bytes.
        /// </summary>
        public virtual byte[] FileReadBytes(string filePath, bool IsEncrypted)
        {
            short tries = 0;
            while (true)
            {
                try
                {
                    if (!IsEncrypted)
                    {
                        return System.IO.File.ReadAllBytes(filePath);
                    }
                    else
                    {
                        using (var fs = System.IO.File.OpenRead(filePath))
                            return AppConfig.Crypto.DecryptBytesFile(fs);
                    }
                }
                catch (System.IO.IOException)
                {
                    if (tries < 3)
                    {
                        tries++;
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public virtual void FileWriteText(string filePath, string contents, bool IsEncrypted)
        {
            short tries = 0;
            while (true)
            {
                try
                {
                    if (!IsEncrypted)
                    {
                        // Writes UTF-16 so that FileReadText's default encoding reads the text
                        // back unchanged.
                        System.IO.File.WriteAllText(filePath, contents, Encoding.Unicode);
                    }
                    else
                    {
                        // Create mode truncates an existing file, so no old trailing bytes remain
                        // after shorter encrypted output.
                        using (var fs = System.IO.File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            AppConfig.Crypto.EncryptTextFile(contents, fs);
                    }
                    // Leaving here ends the retry loop after a successful write; without it the
                    // loop would keep rewriting the file.
                    return;
                }
                catch (System.IO.IOException)
                {
                    if (tries < 3)
                    {
                        tries++;
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }            
        }

        public virtual void FileWriteBytes(string filePath, byte[] contents, bool IsEncrypted)
        {
            short tries = 0;
            while (true)
            {
                try
                {
                    if (!IsEncrypted)
                    {
                        System.IO.File.WriteAllBytes(filePath, contents);
                    }
                    else
                    {
                        // As with text, Create mode truncates any existing file, and
                        // FileShare.None keeps other handles out while the encrypted bytes are
                        // written.
                        using (var fs = System.IO.File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            AppConfig.Crypto.EncryptBytesFile(contents, fs);
                    }
                    return;
                }
                catch (System.IO.IOException)
                {
                    if (tries < 3)
                    {
                        tries++;
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public virtual void FileCopy(string fromFilePath, string toFilePath)
        {
            // Overwrites any existing target file.
            System.IO.File.Copy(fromFilePath, toFilePath, true);
        }
        public virtual void FileCopyAndEncrypt(string fromFilePath, string toFilePath)
        {
            // The source is read whole into memory without retries, and encryption happens only
            // when AppConfig.UseEncryption is on; only the write gets the retry loop.
            this.FileWriteBytes(toFilePath, File.ReadAllBytes(fromFilePath), AppConfig.UseEncryption);
        }
        public virtual void FileCopyAndDecrypt(string fromFilePath, string toFilePath)
        {
            // The source is treated as encrypted only when encryption is on; the target is always
            // written as plain bytes with no retry.
            if (AppConfig.UseEncryption)
            {
                System.IO.File.WriteAllBytes(toFilePath, AppConfig.Crypto.DecryptBytesFile(File.OpenRead(fromFilePath)));
            }
            else
            {
                System.IO.File.WriteAllBytes(toFilePath, File.ReadAllBytes(fromFilePath));
            }
        }

        public virtual long FileLength(string filePath)
        {
            // FileInfo reads the length on demand, so a missing file throws instead of returning
            // zero.
            return (new FileInfo(filePath)).Length;
        }

    }
}
